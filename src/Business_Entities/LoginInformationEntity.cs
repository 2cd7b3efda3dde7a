/*
 * Bundles the results returned together at login: a result string plus lists of login users,
 * customer billing summaries, system messages and settings. Each list stays null until assigned.
 */
using System.Collections.Generic;

namespace phoneApp.Business_Entities
{
    public class LoginInformationEntity
    {
        public string AccountLoginResult { get; set; }
        public List<LoginUserEntity> LoginUserResult { get; set; }
        public List<CustBillingQuickLookupEntity> CustBillingQuickLookupResult { get; set; }
        public List<SystemMessageEntity> SystemMessageResult { get; set; }
        public List<SystemSettingEntity> SystemSettingResult { get; set; }
        public List<SystemSettingFromIgniteEntity> SystemSettingFromIgniteResult { get; set; }

    }
}
