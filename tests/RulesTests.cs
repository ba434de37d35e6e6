/*
 * Unit tests for two rules of the helper library that need no installed app: reading one output
 * line as a check result, and deciding from two version strings whether an update exists.
 */
using System.Linq;
using SquirrelReleaseHelperStandard.Helper;
using SquirrelReleaseHelperStandard.Model;
using Xunit;

namespace SquirrelReleaseHelperStandard.Tests
{
    public class RulesTests
    {
        [Fact]
        public void TryDeserializeJsonReadsOnlyBracketedValidJson()
        {
            var line = "{\"currentVersion\":\"1.0.0\",\"futureVersion\":\"1.2.0\",\"releasesToApply\":[{\"version\":\"1.2.0\",\"releaseNotes\":\"\"}]}";
            Assert.True(line.TryDeserializeJson(out CheckUpdateReturnParameter parameter));
            Assert.Equal("1.0.0", parameter.CurrentVersion);
            Assert.Equal("1.2.0", parameter.FutureVersion);
            Assert.Equal("1.2.0", parameter.ReleasesToApply.Single().Version);

            // "50" has the shape of the percentage lines Update.exe prints and must not count as a
            // check result; a truncated object must fail too.
            Assert.False("50".TryDeserializeJson(out CheckUpdateReturnParameter _));
            Assert.False("{\"currentVersion\":}".TryDeserializeJson(out CheckUpdateReturnParameter _));
        }

        /// <summary>
        /// 1.9.0 against 1.10.0 expects true, which a character comparison would miss because '9'
        /// sorts after '1'.
        /// </summary>
        [Theory]
        [InlineData("1.9.0", "1.10.0", true)]
        [InlineData("1.2.0", "1.2.0", false)]
        [InlineData("1.10", "1.9-beta", false)]
        public void NewVersionAvailableComparesNumbersElseText(string current, string future, bool expected)
        {
            var parameter = new CheckUpdateReturnParameter { CurrentVersion = current, FutureVersion = future };
            Assert.Equal(expected, parameter.NewVersionAvailable);
        }
    }
}
