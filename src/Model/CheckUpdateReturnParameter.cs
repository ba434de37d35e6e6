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
                // Numeric compare when both parse, so "1.10.0" is newer than "1.9.0".
                if (Version.TryParse(CurrentVersion, out var current) && Version.TryParse(FutureVersion, out var future))
                    return current < future;
                // Fallback compares text ordinally, so "1.10" sorts before "1.9"; a null version
                // sorts lowest.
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
