/*
 * Declares a callback type that receives one training member.
 */
using alroVel.Training.Profile;

namespace alroVel.Training.Member
{
    public delegate void dravivioTrainingMemberAction(dravivioITrainingMember member);
}
