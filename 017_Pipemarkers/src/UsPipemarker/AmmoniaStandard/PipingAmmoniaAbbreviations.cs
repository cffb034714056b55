/*
 * Defines the pressure levels and physical states for ammonia piping, each with None as its
 * default value.
 */
namespace Pipemarkers.UsPipemarker.AmmoniaStandard
{
    public enum PressureLevels { None, Low, High }
    public enum PhysicalStates { None, Liquid, Vapor, Both }
}
