/*
 * Checks that the keyword filter accepts a union name and motto in two cases: before the filter
 * service is set up, and after it has been initialised, authorised and given its list.
 */
using System.Collections.Generic;
using Jalsato.Service.Susanoo;
using Xunit;

namespace Susanoo.Tests
{
    // Names pass the keyword filter when it answers UNKNOWN (no list yet) or MATCH.
    [Collection("Rules")]
    public class ModerationTests
    {
        [Fact]
        public void UnknownAndMatchAreAccepted()
        {
            var results = new List<string>();
            Moderation.Instance.ValidateWords("union", "motto", (ok, message) => results.Add(ok + " " + message));
            QuaviNex.KeywordFilter.Service.InitializeService("k", "s", null);
            QuaviNex.KeywordFilter.Service.Authorize("r", null, null);
            QuaviNex.KeywordFilter.Service.UpdateKeywordList(null, null);
            Moderation.Instance.ValidateWords("union", "motto", (ok, message) => results.Add(ok + " " + message));
            // Both answers are accepted, each with an empty message.
            Assert.Equal(new[] { "True ", "True " }, results);
        }
    }
}
