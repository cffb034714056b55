/*
 * Returns the custom data loader for a standard. Only UK has one; any other standard gets null and
 * an empty error string.
 */
using Pipemarkers.UKStandard;

namespace Pipemarkers.PipemarkerDataAccessLayer
{
  public static class PipemarkerCustomDataAccessFactory
  {
    public static IPipeMarkerCustomDataAccess GetPipemarkerCustomDataAccess(PipemarkerStandard standard, string pipemarkerDataUri, out string error)
    {
      switch (standard)
      {
        case PipemarkerStandard.UK:
          return new UKPipemarkerCustomDataAccess(pipemarkerDataUri, out error);
      }

      error = string.Empty;
      return null;
    }
  }
}
