/*
 * Drives a 2D character through a chain of Phase objects, advancing one step per Update call in
 * either live or replay mode. In live mode it applies a buffered jump, feeds the current and next
 * state to the AnimationTrigger, then moves m_Phase on through NextStep. In replay mode it
 * restarts from the phase saved at construction or at the last Reset and walks it with
 * NextReplayStep until that returns null, which pauses the avatar. The position, velocity and
 * direction queries all branch on m_IsReplay to the matching live or replay accessor of Phase. The
 * collision delegate is stored statically on Phase, so every avatar shares it.
 */
using System;

using UnityEngine;

namespace ElreRex.Physics2D
{
    public class Avatar
    {
        /// Variables for replay /////////////
        private Phase m_StartPhase;
        private Phase m_Phase;
        /// <summary>
        /// Meaningful only while m_IsReplay is true; it is first assigned by Replay.
        /// </summary>
        private Phase m_ReplayPhase;

        AnimationTrigger m_AnimationTrigger;

        private bool m_IsReplay = false;
        private bool m_IsPlaying = false;

        // Buffered input
        private bool m_Jump = false;

        // Variables for restart phase ///////
        Vec2 m_StartPosition;

        public bool IsReplay()
        {
            return m_IsReplay;
        }

        public Avatar(Vec2 StartPosition)
        {
            m_StartPosition = StartPosition;
            m_AnimationTrigger = new AnimationTrigger();

            // This makes the start default to appearing falling from a height of 1
            m_Phase = Phase.GetFirstPhase(StartPosition, Vec2.zero, 1);
            m_StartPhase = m_Phase;
        }

        public void Play()
        {
            m_IsPlaying = true;
        }

        public void Pause()
        {
            m_IsPlaying = false;
        }

        /// <summary>
        /// Returns the position reached by this step; when paused it returns the offset-0 position
        /// without advancing anything.
        /// </summary>
        public Vec2 Update()
        {
            if (m_IsPlaying)
            {
                Vec2 pos;
                if (!m_IsReplay)
                {
                    // The jump is applied before the animation update and the step, so both
                    // already see its effect.
                    if (m_Jump)
                    {
                        m_Phase.ApplyInput(Phase.PhaseInput.Jump);
                        m_Jump = false;
                    }

                    // Update animations
                    m_AnimationTrigger.Update(m_Phase.State, m_Phase.NextState, m_Phase.MovementDirection, m_Phase.NextMovementDirection, m_Phase.AvaliableTicks);

                    // Go forward
                    Phase next = m_Phase.NextStep(out pos);
                    m_Phase = next;

                    return pos;
                }
                else
                {
                    // Reset jump
                    m_Jump = false;

                    // Update animations
                    m_AnimationTrigger.Update(m_ReplayPhase.State, m_ReplayPhase.NextState, m_ReplayPhase.MovementDirection, m_ReplayPhase.NextMovementDirection, m_ReplayPhase.AvaliableReplayTicks);

                    // Go forward
                    Phase next = m_ReplayPhase.NextReplayStep(out pos);
                    // A null step marks the end of the recording: pos from this last step is still
                    // returned, and later paused Updates report the final replay phase.
                    if (next == null)
                    {
                        Pause();
                    }
                    else
                    {
                        m_ReplayPhase = next;
                    }

                    return pos;
                }
            }
            else
            {
                if (!m_IsReplay)
                {
                    return m_Phase.GetPosition(0);
                }
                else
                {
                    return m_ReplayPhase.GetReplayPosition(0);
                }
            }
        }

        public Vec2 GetPosition(int tickOffset)
        {
            if (!m_IsReplay)
            {
                return m_Phase.GetPosition(tickOffset);
            }
            else
            {
                return m_ReplayPhase.GetReplayPosition(tickOffset);
            }
        }

        public Vec2 GetVelocity(int tickOffset)
        {
            if (!m_IsReplay)
            {
                return m_Phase.GetVelocity(tickOffset);
            }
            else
            {
                return m_ReplayPhase.GetReplayVelocity(tickOffset);
            }
        }

        public void Replay()
        {
            m_IsReplay = true;
            m_IsPlaying = true;

            // Start from the start.
            m_ReplayPhase = m_StartPhase;
            // Rewinds the replay counters held in the start phase before the first NextReplayStep.
            m_ReplayPhase.ResetReplay();
        }

        /// <summary>
        /// Builds a fresh start phase at the stored start position with zero velocity and height 1,
        /// so a later Replay follows the new run; m_Jump is left as it is.
        /// </summary>
        public void Reset(float startTick)
        {
            m_IsReplay = false;
            m_IsPlaying = false;

            m_StartPhase = Phase.GetFirstPhase(m_StartPosition, Vec2.zero, 1);
            m_Phase = m_StartPhase;
        }

        public Phase.PhaseState GetCurrentState()
        {
            // Reads the live phase even while a replay is running.
            return m_Phase != null ? m_Phase.State : Phase.PhaseState.Undefined;
        }

        /// <summary>
        /// Jump sets the buffer and None clears it, so a Jump followed by None before the next
        /// Update has no effect.
        /// </summary>
        public void SetInput(Phase.PhaseInput Input)
        {
            // Input Buffering:
            if (Input == Phase.PhaseInput.Jump)
            {
                m_Jump = true;
            }
            else if (Input == Phase.PhaseInput.None)
            {
                m_Jump = false;
            }
            // Other inputs are ignored
        }

        public int GetMovementDirection()
        {
            if (!m_IsReplay)
            {
                return m_Phase.MovementDirection;
            }
            else
            {
                return m_ReplayPhase.MovementDirection;
            }
        }

        public static void SetCollideDelegate(CollideDelegate cd)
        {
            Phase.Collide = cd;
        }

        public void AddAnimationEntry(AnimationConfig.Entry e)
        {
            m_AnimationTrigger.AddAnimationEntry(e);
        }

        public void SetAnimationCallback(AnimationCallback ac)
        {
            m_AnimationTrigger.SetAnimationCallback(ac);
        }

        public AvatarDebugInfo GetDebugInfo()
        {
            AvatarDebugInfo info;
            info = new AvatarDebugInfo();
            if (m_IsReplay)
            {
                info.State = "Replay: " + m_ReplayPhase.State.ToString();
                info.NextState = m_ReplayPhase.NextState.ToString();
                info.Velocity = m_ReplayPhase.GetReplayVelocity(0);
                info.Position = m_ReplayPhase.GetReplayPosition(0);
                info.AvailableTicks = m_ReplayPhase.AvaliableReplayTicks;
                // Elapsed ticks are clamped at zero for display.
                info.ElapsedTicks = Math.Max(0, m_ReplayPhase.ElapsedReplayTicks);
            }
            else
            {
                info.State = m_Phase.State.ToString();
                info.NextState = m_Phase.NextState.ToString();
                // Live mode reads the Velocity property, whereas replay mode goes through
                // GetReplayVelocity(0).
                info.Velocity = m_Phase.Velocity;
                info.Position = m_Phase.GetPosition(0);
                info.AvailableTicks = m_Phase.AvaliableTicks;
                info.ElapsedTicks = Math.Max(0, m_Phase.ElapsedTicks);
            }
            return info;
        }
    }
}
