using System;
using UnityEngine;

namespace Desynched.Time
{
    /// <summary>
    /// An object that lives on the timelines: present objects and their desync and sync copies.
    /// TimeObjectTemplate implements it; the four bodies here are reached only by a subclass that
    /// has none of its own.
    /// </summary>
    public interface ITimeObject
    {
        int CurrentTick { get; set; }
        Action<int> OnLayerChanged { get; set; }

        TimeMode GetTimeMode();
        TimeObjectType GetTimeObjectType();
        bool GetIsActive();
        void SetTimeActive(bool active);
        bool GetIsSyncCopy();
        bool GetIsDesyncCopy();
        bool GetIsPresentObject();
        bool GetIsPlayer();
        bool GetIsProjectile();
        int GetCopyId();
        ITimeObject GetPresentObject();
        ITimeObject GetSyncObject();
        ITimeObject GetDesyncObject();
        Vector2 GetVelocity();

        void StoreState(int tick);
        void OnGlobalTimeModeChanged(TimeMode newTimeMode);
        void SetClientVisible(bool visible);
        void ChangeVisuals(bool samePhase);
        void EraseExistence();

        bool HasTickAndTimeState(int tick) => false;
        bool SyncUpdate(int tick, float deltaTime) => true;
        void DesyncUpdate(int tick) { }
        void SetSyncObjectStateToTick(int tick) { }
    }
}
