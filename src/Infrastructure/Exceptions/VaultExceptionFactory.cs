/*
 * Logs a vault failure and picks its exception type, judging by the host's result object, whether
 * it is passed directly or inside one of three async result kinds.
 */
using DXP;

namespace SingleComponentEditor.Infrastructure.Exceptions
{
    public static class VaultExceptionFactory
    {
        // A failure that the vault server reported in its answer is a ServerException.
        public static VaultException Create(string message, object hostResult, ILogger log = null)
        {
            log?.Error(message);
            // Each result shape is tried in turn and the first match wins. A null or unknown
            // object leaves result null, which gives a plain VaultException.
            var result = hostResult as IEDM_Result
                ?? (hostResult as IEDM_AsyncBasicResult)?.GetResult()
                ?? (hostResult as IEDM_AsyncFileResult)?.GetResult()
                ?? (IEDM_Result)(hostResult as IEDM_AsyncRawSearchResult)?.GetResult();
            return result != null && !result.GetSuccess() ? new ServerException(message) : new VaultException(message);
        }
    }
}
