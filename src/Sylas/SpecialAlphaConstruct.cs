/*
 * Short state that, on the server, gives the caster a 30-second timed buff, the one held in
 * Prefabs.spawnConstructs, then returns to main after 0.35 s.
 */
using EntityStates;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
    internal class SpecialAlphaConstruct : BaseSkillState
    {
        private float duration = 0.35f;

        public override void OnEnter()
        {
            base.OnEnter();

            if (NetworkServer.active)
            {
                base.characterBody.AddTimedBuff(Prefabs.spawnConstructs, 30f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        /// <summary>
        /// Skill priority lets other skills interrupt this brief state.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
