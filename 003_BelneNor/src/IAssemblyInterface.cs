/*
 * Returns a System.Reflection Assembly through a single method.
 */
using System.Reflection;

namespace BelneNor
{
	public interface IAssemblyInterface
	{
		public Assembly GetAssemblyName();
	}
}
