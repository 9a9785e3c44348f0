/*
 * Declares the COM-visible contract for building and checking time-based validation strings and
 * for splitting a command line into arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace HERO_StarterUtilities
{
    [Guid("ECCCBCD1-1234-4BC9-AC49-E4743691C83F")]
    public interface IStarterUtilities
    {
        string GetValidationArgumentsString(byte[] pValues);
        bool ValidateArgumentsString(string pArgument, int pRangeMilliSeconds);
        string[] GetArgumentsArray(string pCommandLine);

    }
}
