/*
 * Builds the fixed set of twelve default calculations, each a Calculation holding a Name, a
 * FriendlyName and a Condition tree. GetCalculations calls one builder per calculation. Each
 * builder assembles its tree from shared helpers: object type, single flag bits on an integer
 * property, trust-account exclusion, group type, group names and a 35-day age test. Derived
 * calculations set TotalCalculationName to the Name of a broader calculation that appears earlier
 * in the list, such as the base user calculation. The two privileged calculations also attach an
 * AttributeScopeQuery that names an attribute of the matched groups and a second condition for the
 * objects held in it.
 */
#define TRACE
using System.Collections.Generic;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class DefaultCalculationsProvider
    {
        /// <summary>
        /// Single-bit masks for the integer flag property. GetUacHaveFlag and GetUacNotHaveFlag
        /// each test one mask, so requiring two bits means adding two conditions.
        /// </summary>
        private const int UAC_DISABLED_ACCOUNT = 0x0002;
        private const int UAC_PASSWORD_NOT_REQUIRED = 0x0020;
        private const int UAC_DONT_EXPIRE_PASSWORD = 0x10000;

        /// <summary>
        /// NotTrustAccount compares against this value with NotEquals, so an object is excluded
        /// only when its value is exactly this one.
        /// </summary>
        private const int SAM_TRUST_ACCOUNT = 0x30000002;

        /// <summary>
        /// These group-type values exceed int.MaxValue, which is why the casts are unchecked. For
        /// example, 0x80000005 is 2147483653, which wraps to -2147483643 as an int.
        /// GetSecurityGroupTypeCondition compares each value with Equals, so a group type must
        /// equal one of these five exactly.
        /// </summary>
        private const int ADS_GROUP_TYPE_BUILTIN_LOCAL_SECURITY = unchecked((int)0x80000005);
        private const int ADS_GROUP_TYPE_DOMAIN_LOCAL_SECURITY = unchecked((int)0x80000004);
        private const int ADS_GROUP_TYPE_BUILTIN_GLOBAL_SECURITY = unchecked((int)0x80000003);
        private const int ADS_GROUP_TYPE_GLOBAL_SECURITY = unchecked((int)0x80000002);
        private const int ADS_GROUP_TYPE_UNIVERSAL_SECURITY = unchecked((int)0x80000008);

        /// <summary>
        /// Age threshold shared by both inactive calculations: the date property must be older than
        /// 35 days.
        /// </summary>
        private const int INACTIVE_DAYS = 35;

        /// <summary>
        /// Returns a new list of new Calculation and condition objects on every call, so a caller
        /// that changes what it receives does not affect later calls. Every calculation with a
        /// TotalCalculationName is added after the calculation whose Name it refers to.
        /// </summary>
        public IEnumerable<Calculation> GetCalculations()
        {
            List<Calculation> result = new List<Calculation>();
            result.Add(GetUserCalculation());
            result.Add(GetInactiveUserCalculation());
            result.Add(GetNotExpiredPasswordUserCalculation());
            result.Add(GetNoRequiredPasswordUserCalculation());
            result.Add(GetServiceAccountCalculation());
            result.Add(GetDisabledServiceAccountCalculation());
            result.Add(GetEnabledServiceAccountCalculation());
            result.Add(GetInactiveServiceAccountCalculation());
            result.Add(GetSecurityGroupCalculation());
            result.Add(GetEmptySecurityGroupCalculation());
            result.Add(GetPrivilegedUserCalculation());
            result.Add(GetPrivilegedGroupCalculation());

            return result;
        }

        /// <summary>
        /// Base user filter: objects of this type whose flag property lacks UAC_DISABLED_ACCOUNT
        /// and whose trust property is not SAM_TRUST_ACCOUNT. The three conditions are combined
        /// under the CompositeCondition's default operator. This Name is the TotalCalculationName
        /// of the other user calculations and of the privileged user calculation.
        /// </summary>
        private Calculation GetUserCalculation()
        {
            Calculation result = new Calculation { FriendlyName = StringDecoder.GetString(67863506), Name = StringDecoder.GetString(67863485) };
            CompositeCondition condition = new CompositeCondition
                                               {
                                                   ConditionsList =
                                                       {
                                                           GetTypeCondition(StringDecoder.GetString(67863443)),
                                                           GetUacNotDisabledAcc(),
                                                           NotTrustAccount()
                                                       }
                                               };

            result.Condition = condition;

            return result;
        }

        /// <summary>
        /// Uses the same three filters as GetUserCalculation plus UAC_DONT_EXPIRE_PASSWORD. A flag
        /// value of 0x10000 passes. A value of 0x10002 also has the disabled bit set, so
        /// GetUacNotDisabledAcc drops it.
        /// </summary>
        private Calculation GetNotExpiredPasswordUserCalculation()
        {
            Calculation result = new Calculation
                                     {
                                         FriendlyName = StringDecoder.GetString(67862628),
                                         Name = StringDecoder.GetString(67862561),
                                         TotalCalculationName = StringDecoder.GetString(67863485)
                                     };
            CompositeCondition condition = new CompositeCondition
                                               {
                                                   ConditionsList =
                                                       {
                                                           GetTypeCondition(StringDecoder.GetString(67863443)),
                                                           GetUacNotDisabledAcc(),
                                                           NotTrustAccount(),
                                                           GetUacHaveFlag(UAC_DONT_EXPIRE_PASSWORD)
                                                       }
                                               };

            result.Condition = condition;
            return result;
        }

        /// <summary>
        /// Adds the UAC_PASSWORD_NOT_REQUIRED bit (0x20) to the base user filter and names the base
        /// user calculation as its total.
        /// </summary>
        private Calculation GetNoRequiredPasswordUserCalculation()
        {
            Calculation result = new Calculation
                                     {
                                         FriendlyName = StringDecoder.GetString(67862538),
                                         Name = StringDecoder.GetString(67862723),
                                         TotalCalculationName = StringDecoder.GetString(67863485)
                                     };
            CompositeCondition condition = new CompositeCondition
                                               {
                                                   ConditionsList =
                                                       {
                                                           GetTypeCondition(StringDecoder.GetString(67863443)),
                                                           GetUacNotDisabledAcc(),
                                                           NotTrustAccount(),
                                                           GetUacHaveFlag(UAC_PASSWORD_NOT_REQUIRED)
                                                       }
                                               };

            result.Condition = condition;
            return result;
        }

        /// <summary>
        /// Base user filter plus GetInactiveCondition(INACTIVE_DAYS). An enabled, non-trust user is
        /// included only when its date property is older than 35 days.
        /// </summary>
        private Calculation GetInactiveUserCalculation()
        {
            Calculation result = new Calculation
                                     {
                                         FriendlyName = StringDecoder.GetString(67862709),
                                         Name = StringDecoder.GetString(67862672),
                                         TotalCalculationName = StringDecoder.GetString(67863485)
                                     };
            CompositeCondition condition = new CompositeCondition
                                               {
                                                   ConditionsList =
                                                       {
                                                           GetTypeCondition(StringDecoder.GetString(67863443)),
                                                           GetUacNotDisabledAcc(),
                                                           NotTrustAccount(),
                                                           GetInactiveCondition(INACTIVE_DAYS)
                                                       }
                                               };

            result.Condition = condition;
            return result;
        }

        /// <summary>
        /// Matches objects of the group type whose group-type value equals one of the five security
        /// constants. This Name is the total for both the empty security group calculation and the
        /// privileged group calculation.
        /// </summary>
        private static Calculation GetSecurityGroupCalculation()
        {
            Calculation result = new Calculation
                                     {
                                         FriendlyName = StringDecoder.GetString(67862901),
                                         Name = StringDecoder.GetString(67862857)
                                     };
            CompositeCondition condition = new CompositeCondition { ConditionsList = { GetTypeCondition(StringDecoder.GetString(67862819)), GetSecurityGroupTypeCondition() } };

            result.Condition = condition;
            return result;
        }

        private static Calculation GetEmptySecurityGroupCalculation()
        {
            Calculation result = new Calculation
                                     {
                                         FriendlyName = StringDecoder.GetString(67862839),
                                         Name = StringDecoder.GetString(67862801),
                                         TotalCalculationName = StringDecoder.GetString(67862857)
                                     };
            CompositeCondition condition = new CompositeCondition
                                               {
                                                   ConditionsList =
                                                       {
                                                           GetTypeCondition(StringDecoder.GetString(67862819)),
                                                           GetSecurityGroupTypeCondition()
                                                       }
                                               };

            // Empty is given no compare value, so PropertyValue stays null. The privileged
            // calculations scope on this same attribute id.
            StringPropertyCondition emptyMembersCondition = new StringPropertyCondition(StringDecoder.GetString(67864110), StringOperator.Empty);
            condition.ConditionsList.Add(emptyMembersCondition);

            // Appended to the same list after the empty-members test, so it is combined with the
            // three earlier entries under the list's default operator.
            EmptyPrimaryMembershipCondition condPrimaryGroup = new EmptyPrimaryMembershipCondition();
            condition.ConditionsList.Add(condPrimaryGroup);

            result.Condition = condition;
            return result;
        }

        /// <summary>
        /// Works in two stages. Condition picks groups whose name passes
        /// GetPrivilegedGroupsCondition. AttributeScopeQuery then names an attribute of those
        /// groups and requires the objects in it to pass the base user filter. Expanded is set,
        /// with a security-group ExpandedObjectsCondition.
        /// </summary>
        private static Calculation GetPrivilegedUserCalculation()
        {
            Calculation result = new Calculation
                                     {
                                         FriendlyName = StringDecoder.GetString(67863019),
                                         Name = StringDecoder.GetString(67862951),
                                         TotalCalculationName = StringDecoder.GetString(67863485)
                                     };

            // Unlike GetSecurityGroupCalculation, no group-type test is applied here, so a name
            // match alone selects the group.
            CompositeCondition privilegedGroupsCondition = new CompositeCondition { ConditionsList = { GetTypeCondition(StringDecoder.GetString(67862819)), GetPrivilegedGroupsCondition() } };
            result.Condition = privilegedGroupsCondition;

            result.AttributeScopeQuery = new AttributeScopeQuery();
            result.AttributeScopeQuery.PropertyName = StringDecoder.GetString(67864110);

            // Objects held in the scoped attribute must pass the same three filters as
            // GetUserCalculation.
            CompositeCondition usersCondition = new CompositeCondition
                                                    {
                                                        ConditionsList =
                                                            {
                                                                GetTypeCondition(StringDecoder.GetString(67863443)),
                                                                GetUacNotDisabledAcc(),
                                                                NotTrustAccount()
                                                            }
                                                    };
            result.AttributeScopeQuery.Condition = usersCondition;

            // Built as its own instance, although its two filters match those of
            // GetSecurityGroupCalculation.
            CompositeCondition expandCondition = new CompositeCondition
                                                     {
                                                         ConditionsList =
                                                             {
                                                                 GetTypeCondition(StringDecoder.GetString(67862819)),
                                                                 GetSecurityGroupTypeCondition()
                                                             }
                                                     };
            result.AttributeScopeQuery.Expanded = true;
            result.AttributeScopeQuery.ExpandedObjectsCondition = expandCondition;

            return result;
        }

        /// <summary>
        /// Same two-stage shape as GetPrivilegedUserCalculation. The difference is that objects
        /// held in the attribute must themselves be security groups, and the total is the security
        /// group calculation.
        /// </summary>
        private static Calculation GetPrivilegedGroupCalculation()
        {
            Calculation result = new Calculation
                                     {
                                         FriendlyName = StringDecoder.GetString(67862935),
                                         Name = StringDecoder.GetString(67866232),
                                         TotalCalculationName = StringDecoder.GetString(67862857)
                                     };

            CompositeCondition privilegedGroupsCondition = new CompositeCondition { ConditionsList = { GetTypeCondition(StringDecoder.GetString(67862819)), GetPrivilegedGroupsCondition() } };
            result.Condition = privilegedGroupsCondition;

            result.AttributeScopeQuery = new AttributeScopeQuery();
            result.AttributeScopeQuery.PropertyName = StringDecoder.GetString(67864110);

            CompositeCondition groupsCondition = new CompositeCondition
            {
                ConditionsList =
                {
                    GetTypeCondition(StringDecoder.GetString(67862819)),
                    GetSecurityGroupTypeCondition()
                }
            };
            // groupsCondition and expandCondition hold identical filters in separate instances, so
            // changing one leaves the other untouched.
            result.AttributeScopeQuery.Condition = groupsCondition;

            CompositeCondition expandCondition = new CompositeCondition
                                                     {
                                                         ConditionsList =
                                                             {
                                                                 GetTypeCondition(StringDecoder.GetString(67862819)),
                                                                 GetSecurityGroupTypeCondition()
                                                             }
                                                     };
            result.AttributeScopeQuery.Expanded = true;
            result.AttributeScopeQuery.ExpandedObjectsCondition = expandCondition;

            return result;
        }

        /// <summary>
        /// Excludes only objects whose trust property equals SAM_TRUST_ACCOUNT. Any other value,
        /// for example 0x30000000, passes.
        /// </summary>
        public static IntPropertyCondition NotTrustAccount()
        {
            return new IntPropertyCondition { PropertyName = StringDecoder.GetString(67866205), IntOperator = IntOperator.NotEquals, PropertyValue = SAM_TRUST_ACCOUNT };
        }

        /// <summary>
        /// An Or of eight tests on one name property. Four require an exact match through Equals,
        /// and four only require the text to occur through Contains. A group passes when any one of
        /// the eight succeeds.
        /// </summary>
        private static CompositeCondition GetPrivilegedGroupsCondition()
        {
            return new CompositeCondition
                       {
                           CompositeOperator = CompositeOperator.Or,
                           ConditionsList =
                               {
                                   GetGroupEqualsCondition(StringDecoder.GetString(67866152)), GetGroupContainsCondition(StringDecoder.GetString(67866117)),
                                   GetGroupContainsCondition(StringDecoder.GetString(67866126)), GetGroupContainsCondition(StringDecoder.GetString(67866131)),
                                   GetGroupContainsCondition(StringDecoder.GetString(67866340)), GetGroupEqualsCondition(StringDecoder.GetString(67866345)),
                                   GetGroupEqualsCondition(StringDecoder.GetString(67866362)), GetGroupEqualsCondition(StringDecoder.GetString(67866327))
                               }
                       };
        }

        /// <summary>
        /// Exact-match test on the same name property that GetGroupContainsCondition uses.
        /// </summary>
        private static StringPropertyCondition GetGroupEqualsCondition(string str)
        {
            return new StringPropertyCondition(StringDecoder.GetString(67864292), StringOperator.Equals, str);
        }

        /// <summary>
        /// Contains test on the same property as GetGroupEqualsCondition, so it matches more names
        /// than an exact comparison would.
        /// </summary>
        private static StringPropertyCondition GetGroupContainsCondition(string str)
        {
            return new StringPropertyCondition(StringDecoder.GetString(67864292), StringOperator.Contains, str);
        }

        /// <summary>
        /// An Or of five Equals tests, one per security group-type constant. A group-type value
        /// outside those five fails every test.
        /// </summary>
        private static CompositeCondition GetSecurityGroupTypeCondition()
        {
            return new CompositeCondition
                       {
                           CompositeOperator = CompositeOperator.Or,
                           ConditionsList =
                               {
                                   GetGroupTypeCondition(ADS_GROUP_TYPE_BUILTIN_LOCAL_SECURITY), GetGroupTypeCondition(ADS_GROUP_TYPE_DOMAIN_LOCAL_SECURITY),
                                   GetGroupTypeCondition(ADS_GROUP_TYPE_BUILTIN_GLOBAL_SECURITY), GetGroupTypeCondition(ADS_GROUP_TYPE_GLOBAL_SECURITY),
                                   GetGroupTypeCondition(ADS_GROUP_TYPE_UNIVERSAL_SECURITY)
                               }
                       };
        }

        /// <summary>
        /// Uses Equals, so the stored value must match the constant exactly, all bits included.
        /// </summary>
        private static IntPropertyCondition GetGroupTypeCondition(int value)
        {
            IntPropertyCondition pc = new IntPropertyCondition();
            pc.PropertyName = StringDecoder.GetString(67866272);
            pc.IntOperator = IntOperator.Equals;
            pc.PropertyValue = value;
            return pc;
        }

        /// <summary>
        /// A single type condition with no flag tests, so it covers both disabled and enabled
        /// objects of this type. Its Name is the total for the disabled calculation.
        /// </summary>
        private Calculation GetServiceAccountCalculation()
        {
            Calculation result = new Calculation { FriendlyName = StringDecoder.GetString(67866288), Name = StringDecoder.GetString(67866263), Condition = GetTypeCondition(StringDecoder.GetString(67866475)) };
            return result;
        }

        /// <summary>
        /// Requires the type plus UAC_DISABLED_ACCOUNT set. No NotTrustAccount test is applied to
        /// this type in any of its calculations.
        /// </summary>
        private Calculation GetDisabledServiceAccountCalculation()
        {
            Calculation result = new Calculation
                                     {
                                         FriendlyName = StringDecoder.GetString(67866488),
                                         Name = StringDecoder.GetString(67866406),
                                         TotalCalculationName = StringDecoder.GetString(67866263)
                                     };
            CompositeCondition condition = new CompositeCondition { ConditionsList = { GetTypeCondition(StringDecoder.GetString(67866475)), GetUacDisabledAcc() } };

            result.Condition = condition;
            return result;
        }

        /// <summary>
        /// Requires the type with the disabled bit clear. It sets no TotalCalculationName itself,
        /// but it serves as the total for the inactive service calculation.
        /// </summary>
        private Calculation GetEnabledServiceAccountCalculation()
        {
            Calculation result = new Calculation
                                     {
                                         FriendlyName = StringDecoder.GetString(67866375),
                                         Name = StringDecoder.GetString(67866594)
                                     };
            CompositeCondition condition = new CompositeCondition { ConditionsList = { GetTypeCondition(StringDecoder.GetString(67866475)), GetUacNotDisabledAcc() } };

            result.Condition = condition;
            return result;
        }

        /// <summary>
        /// The enabled filter plus the 35-day age test, with GetEnabledServiceAccountCalculation as
        /// its total.
        /// </summary>
        private Calculation GetInactiveServiceAccountCalculation()
        {
            Calculation result = new Calculation
            {
                FriendlyName = StringDecoder.GetString(67866575),
                Name = StringDecoder.GetString(67866550),
                TotalCalculationName = StringDecoder.GetString(67866594)
            };
            CompositeCondition condition = new CompositeCondition { ConditionsList = { GetTypeCondition(StringDecoder.GetString(67866475)), GetUacNotDisabledAcc(), GetInactiveCondition(INACTIVE_DAYS) } };

            result.Condition = condition;
            return result;
        }

        /// <summary>
        /// Equals test on the type property. Every calculation here begins its condition with one
        /// of three type values.
        /// </summary>
        public static StringPropertyCondition GetTypeCondition(string type)
        {
            return new StringPropertyCondition(StringDecoder.GetString(67866519), StringOperator.Equals, type);
        }

        /// <summary>
        /// Uses OlderThan with AgeDays. Every call in this class passes INACTIVE_DAYS.
        /// </summary>
        public static DateAgePropertyCondition GetInactiveCondition(int ageDays)
        {
            return new DateAgePropertyCondition { PropertyName = StringDecoder.GetString(67865702), Operator = DateAgeOperator.OlderThan, AgeDays = ageDays };
        }

        /// <summary>
        /// Enabled means the UAC_DISABLED_ACCOUNT bit (0x2) is clear, so a value of 0x200 passes
        /// and 0x202 fails.
        /// </summary>
        public static IntPropertyCondition GetUacNotDisabledAcc()
        {
            return GetUacNotHaveFlag(UAC_DISABLED_ACCOUNT);
        }

        public static IntPropertyCondition GetUacDisabledAcc()
        {
            return GetUacHaveFlag(UAC_DISABLED_ACCOUNT);
        }

        /// <summary>
        /// GetUacHaveFlag and GetUacNotHaveFlag target the same property and differ only in
        /// operator. As a result, GetUacDisabledAcc and GetUacNotDisabledAcc split objects on the
        /// same bit.
        /// </summary>
        public static IntPropertyCondition GetUacHaveFlag(int flag)
        {
            return new IntPropertyCondition { PropertyName = StringDecoder.GetString(67865721), IntOperator = IntOperator.HaveFlag, PropertyValue = flag };
        }

        public static IntPropertyCondition GetUacNotHaveFlag(int flag)
        {
            return new IntPropertyCondition { PropertyName = StringDecoder.GetString(67865721), IntOperator = IntOperator.NotHaveFlag, PropertyValue = flag };
        }
    }
}
