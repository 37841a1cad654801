using System;
using NetFwTypeLib;

namespace BELTEDOR.OPPD_IO
{
    public class FirewallEdit
    {
        private static INetFwRule MakeRule(string name, string install)
        {
            Type netFwPolicy2 = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            INetFwPolicy2 netFwPolicy = (INetFwPolicy2)Activator.CreateInstance(netFwPolicy2);
            Type netFwRuleType = Type.GetTypeFromProgID("HNetCfg.FWRule");
            INetFwRule netFwRule = (INetFwRule)Activator.CreateInstance(netFwRuleType);
            int profile = netFwPolicy.CurrentProfileTypes;

            netFwRule.Name = name;
            netFwRule.Description = string.Format("Allow to {0} application.", name);
            netFwRule.ApplicationName = install;
            netFwRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY;
            netFwRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            netFwRule.Enabled = true;
            netFwRule.Profiles = profile;
            netFwRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            return netFwRule;
        }

        private static bool IsRuleExist(INetFwRule rule)
        {
            Type netFwPolicy2 = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            INetFwPolicy2 netFwPolicy = (INetFwPolicy2)Activator.CreateInstance(netFwPolicy2);
            INetFwRules fwRules = netFwPolicy.Rules;
            foreach (INetFwRule fwRule in fwRules)
            {
                if (fwRule.Name == rule.Name &&
                    fwRule.ApplicationName == rule.ApplicationName &&
                    fwRule.Protocol == rule.Protocol &&
                    fwRule.Direction == rule.Direction &&
                    fwRule.Action == rule.Action)
                    return true;
            }
            return false;
        }
        public static bool IsRuleExist(string name, string install)
        {
            INetFwRule netFwRule = MakeRule(name, install);
            return IsRuleExist(netFwRule);
        }
        public static void SetRule(string name, string install)
        {
            Type netFwPolicy2 = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            INetFwPolicy2 netFwPolicy = (INetFwPolicy2)Activator.CreateInstance(netFwPolicy2);
            INetFwRules fwRules = netFwPolicy.Rules;
            INetFwRule newRule = MakeRule(name, install);
            if (IsRuleExist(newRule) == false)
                fwRules.Add(newRule);
        }
    }
}
