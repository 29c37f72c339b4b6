/*
 * Pairs a System.Version with the URL it can be downloaded from.
 */
using System;

namespace ZENVOLIN.ZENMEREN.Domain.Models
{
    public class VersionModel
    {
        public Version Version { get; set; }
        public string DownloadUrl { get; set; }
    }
}
