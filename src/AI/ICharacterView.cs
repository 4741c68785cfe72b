/*
 * Declares the animation-name and facing enums, and the contracts for a character view and a
 * state-machine state. ICharacterView covers waypoint movement, animations played by integer
 * state, a separate box animation with its own timing and name checks, and defender-specific
 * queries. IState is a start, update and stop lifecycle in which OnStart receives an untyped
 * parameter.
 */
using Assets.Scripts.Pathfinding;

using UnityEngine;

namespace Assets.Scripts.AI
{
    /// <summary>
    /// Has the same member order as the enum in Assets.Scripts.AI.Character, so numeric casts from
    /// either enum give the same ids.
    /// </summary>
    public enum ECharacterAnimationName
    {
        Idle,
        Walk,
        Attack,
        Dead,
        Damage,
        Hide,
        Show,
    }

    public enum EDirection
    {
        Left,
        Right
    }

    public interface ICharacterView
    {
        Vector3 Position { get; }

        void StepToWaypoint(float x);

        void TeleportToWaypoint(Waypoint destinationWaypoint);

        Bounds Bounds { get; }

        EDirection Direction { get; set; }

        void Destroy();

        void PlayAnimation(int state);

        float AnimationTime { get; }

        void Flip();

        void SetOpacity(float opacity);

        void PlayBoxAnimation(bool withBox, int boxState);

        float BoxAnimationTime { get; }

        bool IsAnimationActive(string name);

        bool IsBoxAnimationActive(string name);

        void ChangeAnimator(RuntimeAnimatorController newAnimator);

        Vector3 GetBulletMarker();

        void DropBox();

        void ChangeAnimationSpeed(float newSpeed);

        void SetSpecial(int setup);

        void WeaponZoneDefender();

        bool IsDefender();

        void ChangeTargetByAttacks();

        bool CanChangeTargetByAttacks();
    }

    public interface IState
    {
        void OnStart(object parameter);

        void OnUpdate();

        void OnStop();
    }
}
