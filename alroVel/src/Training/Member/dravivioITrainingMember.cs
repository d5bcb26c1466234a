/*
 * Contract for a disposable training participant: profile details, last activity values that can
 * be listed or looked up by attribute, and ValueChanged, whose handlers receive the member along
 * with the new value.
 */
using alroVel.Device.ValueReader;
using System;

namespace alroVel.Training.Member
{
    public delegate void dravivioMemberAttributeValueAction(dravivioITrainingMember member, dravivioAttributeValue val);
    public interface dravivioITrainingMember:IDisposable
    {
        string MemberName { get; }

        string MemberAvatarUrl { get; }

        string MemberCountryCode { get; }

        /// <summary>
        /// Weight without extra weight
        /// </summary>
        float MemberWeight { get; }

        dravivioAttributeValue [] LastActivityValues { get; }
        dravivioAttributeValue GetLastActivityValueByAttribute(dravivioAttribute AttributeType);

        event dravivioMemberAttributeValueAction ValueChanged;
    }
}
