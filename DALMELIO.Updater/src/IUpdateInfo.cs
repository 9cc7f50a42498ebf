/*
 * Read-only view of an update manifest: build number and time, the files to install, and download
 * state flags.
 */
using System;
using System.Collections.Generic;

namespace DALMELIO.Updater
{
    public interface IUpdateInfo
    {
        int BuildVersion { get; }
        long BuildDateTime { get; }
        string DescriptionUrl { get; }
        List<ApkInfo> Apks { get; }
        ServerUrl[] ServerUrls { get; }
        bool IsDownloaded { get;  }
        bool IsDownloading { get; }

        DateTime GetDateTime();
    }
}
