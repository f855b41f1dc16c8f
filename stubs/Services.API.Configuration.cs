// Stand-in for the service layer's configuration (VALNEVIK.Huxley.Services.API.Configuration): the business rule values (BRV) policy,
// which switches rules on or off and gives them their parameters, by rule name (property_handler) and entity type. The product reads
// them from its BRV file; here they are the values of the import rules this layer's import services add, and every other rule is on
// with no parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Diagnostics;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.Services.API.Configuration
{
    public class RuleInfo
    {
        public bool IsActive { get; set; }
        public IEnumerable<RuleParameter> Parameters { get; set; }
    }

    public interface ISAPIBRVPolicy : IBRVPolicy
    {
        RuleInfo GetRuleInfo(string ruleName, string typeName);
    }

    public class BRVPolicy : ISAPIBRVPolicy
    {
        // entity type, rule name, parameters as name=value
        private static readonly Tuple<string, string, string[]>[] Values =
        {
            Tuple.Create("IAccount", "AccountNumber_ValidAccountNumberActualPart", new[] { "Format=^\\d-?\\d{4}$" }),
        };

        public RuleInfo GetRuleInfo(string ruleName, string typeName)
        {
            var values = Values.FirstOrDefault(v => v.Item1 == typeName && v.Item2 == ruleName);
            return new RuleInfo
            {
                IsActive = true,
                Parameters = values == null ? null : values.Item3.Select(p => p.Split(new[] { '=' }, 2)).Select(p => new RuleParameter(p[0], p[1])).ToList()
            };
        }
    }
}
