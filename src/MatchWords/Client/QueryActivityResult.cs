/*
 * Result of an activity query: an error code plus the fetched activity messages.
 */
using System.Collections.Generic;
using MatchWords.Model.PlayFab;

namespace MatchWords.Client
{
    struct QueryActivityResult
    {
        public ErrorCode ErrorCode;
        public List<ActivityMessage> ActivityMessages;
    }
}
