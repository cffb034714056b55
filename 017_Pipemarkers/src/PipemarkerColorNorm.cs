/*
 * A value type naming a color norm, the ribbon and tape color scheme it applies, and whether
 * printing it needs a multicolor printer. Because it is a struct, default(PipemarkerColorNorm) has
 * a null Name, and callers use that to tell that no match was found.
 */
using System;

namespace Pipemarkers
{
    public struct PipemarkerColorNorm
    {
        public string Name { get; set; }
        /// <summary>
        /// Id is get-only, so only the four-argument constructor can give it a value; the other
        /// constructors leave it null.
        /// </summary>
        public Guid? Id { get; }
        public bool RequireMultiColorPrinter { get; set; }
        public PipemarkerColorScheme ColorScheme { get; set; }

        /// <summary>
        /// A norm built this way is treated as printable on any printer, because
        /// requireMultiColorPrinter defaults to false.
        /// </summary>
        public PipemarkerColorNorm(string name, PipemarkerColorScheme colorScheme)
            : this(name, requireMultiColorPrinter: false, colorScheme) { }

        public PipemarkerColorNorm(string name, bool requireMultiColorPrinter, PipemarkerColorScheme colorScheme)
        {
            Name = name;
            RequireMultiColorPrinter = requireMultiColorPrinter;
            ColorScheme = colorScheme;
            Id = null;
        }

        public PipemarkerColorNorm(Guid? id, string name, PipemarkerColorScheme colorScheme, bool requireMultiColorPrinter)
            : this(name, requireMultiColorPrinter, colorScheme)
        {
            Id = id;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
