/*
 * Exposes build number and version strings, records a new version number, and marks the current
 * version stable.
 */
using Jalmenex.Base;
using Registrator.Core.EventLog;
using System;

namespace Registrator.Core.Manager
{
    public interface IActualVersionManager
    {
        int BuildVersion { get; }
        string Version { get; }
        string FormatterVersionBuild { get; }
        void SetNewVersion(int newVersion);
        void ThisVersionIsStable();
    }
}
