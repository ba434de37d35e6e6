using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SquirrelReleaseHelperStandard.Model
{
    [Serializable]
    public class CheckUpdateReturnParameter
    {
        [JsonPropertyName("currentVersion")]
        public string CurrentVersion { get; set; }

        [JsonPropertyName("futureVersion")]
        public string FutureVersion { get; set; }

        [JsonIgnore]
        public bool NewVersionAvailable
        {
            get
            {
                // Numeric compare of the part before a pre-release suffix when both parse and differ,
                // so "1.10.0" and "1.10.0-beta" are newer than "1.9.0".
                if (Version.TryParse(CurrentVersion?.Split('-')[0], out var current) && Version.TryParse(FutureVersion?.Split('-')[0], out var future) && current != future)
                    return current < future;
                // Fallback compares text ordinally, for equal numbers with other suffixes or text that
                // doesn't parse; a null version sorts lowest.
                return string.CompareOrdinal(CurrentVersion, FutureVersion) < 0;
            }
        }


        [JsonPropertyName("releasesToApply")]
        public List<SquirrelVersionInfo> ReleasesToApply { get; set; }
    }

    [Serializable]
    public class SquirrelVersionInfo
    {
        [JsonPropertyName("version")]
        public string Version { get; set; }
        [JsonPropertyName("releaseNotes")]
        public string ReleaseNotes { get; set; }
    }
}
