/*
 * Drives one object along a route path as a small state machine that advances on each
 * ExecuteScript call. Create supplies the object and a pathMoveModule, Run queues Setup, and Setup
 * configures the module from the object's fields and switches to ExecutePath, which moves the
 * object and then updates the attached navRouteEvent instances. An event whose top state is a
 * waiting one pauses movement from the next call on. Playback time is kept on the object's
 * navPath, so a later Setup resumes where Destroy left off.
 */
using UnityEngine;
using System.Collections.Generic;

namespace nav
{
    public class navPathScript
    {
        public objMap targetObject;
        private navPath routePath;
        private pathMoveModule moveModule;
        /// <summary>
        /// Set by the previous event pass; while it is true, ExecutePath only updates events.
        /// </summary>
        private bool waitExecute;
        /// <summary>
        /// Last values applied to moveModule; BackupUpdate compares against these to forward only
        /// the fields that changed.
        /// </summary>
        private int backupRoutePathId;
        public float backupSpeed;
        private bool backupRoundtrip;
        private bool backupLoop;
        private PathScriptState state;
        private List<navRouteEvent> routeEvent = new List<navRouteEvent>();

        public void ForceOffWaitExecute()
        {
            this.waitExecute = false;
        }

        public bool IsGoal
        {
            get { return this.moveModule != null ? this.moveModule.IsGoal : false; }
        }

        public eTRANSPORT Transport
        {
            get { return this.moveModule != null ? this.moveModule.Transport : eTRANSPORT.WALK; }
            set
            {
                if (this.moveModule != null)
                {
                    this.moveModule.Transport = value;
                }
            }
        }

        public pathMoveModule GetMoveModule()
        {
            return this.moveModule;
        }

        public eMATERIAL Material
        {
            get { return (eMATERIAL)(this.moveModule != null ? this.moveModule.Material : 0); }
        }

        /// <summary>
        /// Records when and how far the object got on its path so that the path's GameTime keeps
        /// counting from there; moveModule must exist whenever the object has a path id.
        /// </summary>
        public void Destroy()
        {
            if (this.targetObject != null && this.targetObject.routepathid != 0)
            {
                navPath path = SingletonMonoBehaviour<navRouteMng>.instance.Path.Get(this.targetObject.routepathid);
                path.stopTime = Time.time;
                path.elapsedTime = this.moveModule.ElapsedTime;
            }
        }

        /// <summary>
        /// Must come before Run, because Setup returns early without a module and leaves the state
        /// at Setup.
        /// </summary>
        public void Create(objMap obj)
        {
            this.targetObject = obj;
            if (this.moveModule == null)
            {
                this.moveModule = new pathMoveModule();
            }
        }

        public void Run()
        {
            // Only changes the state; the setup work happens on the next ExecuteScript.
            this.ChangeState(PathScriptState.Setup);
        }

        public void AddEvent(navRouteEvent value)
        {
            this.routeEvent.Add(value);
        }

        public void RemoveEvent(navRouteEvent value)
        {
            this.routeEvent.Remove(value);
        }

        public void ChangeState(PathScriptState state)
        {
            this.state = state;
        }

        private void BackupUpdate()
        {
            // A change of path id to 0 updates the module's path but keeps the previous routePath
            // reference.
            if (this.backupRoutePathId != this.targetObject.routepathid)
            {
                this.moveModule.Path = this.targetObject.routepathid.ToString();
                if (this.targetObject.routepathid != 0)
                {
                    this.routePath = SingletonMonoBehaviour<navRouteMng>.instance.Path.Get(this.targetObject.routepathid);
                }
            }
            if (this.backupSpeed != this.targetObject.speed)
            {
                this.moveModule.Speed = this.targetObject.speed;
            }
            if (this.backupRoundtrip != this.targetObject.roundtrip)
            {
                this.moveModule.Roundtrip = this.targetObject.roundtrip;
            }
            if (this.backupLoop != this.targetObject.loop)
            {
                this.moveModule.Loop = this.targetObject.loop;
            }
            this.backupRoutePathId = this.targetObject.routepathid;
            this.backupSpeed = this.targetObject.speed;
            this.backupRoundtrip = this.targetObject.roundtrip;
            this.backupLoop = this.targetObject.loop;
        }

        public void ExecuteScript()
        {
            switch (this.state)
            {
                case PathScriptState.Standby:
                    this.Standby();
                    break;
                case PathScriptState.Setup:
                    this.Setup();
                    break;
                case PathScriptState.ExecutePath:
                    this.ExecutePath();
                    break;
                case PathScriptState.ExecuteEvent:
                    this.ExecuteEvent();
                    break;
                case PathScriptState.Finish:
                    this.Finish();
                    break;
            }
        }

        private void Standby()
        {
            this.ExecuteAlwaysEvent();
        }

        private void Setup()
        {
            if (this.moveModule == null)
            {
                return;
            }
            // Clearing first keeps state from an earlier run from carrying over before the module
            // is configured from the object's current fields.
            this.moveModule.Clear();
            this.moveModule.Path = this.targetObject.routepathid.ToString();
            this.moveModule.Transport = eTRANSPORT.WALK;
            this.moveModule.Speed = this.targetObject.speed;
            this.moveModule.Roundtrip = this.targetObject.roundtrip;
            this.moveModule.Loop = this.targetObject.loop;
            this.routePath = SingletonMonoBehaviour<navRouteMng>.instance.Path.Get(this.targetObject.routepathid);
            foreach (navRouteEvent current in this.routeEvent)
            {
                current.Setup(this);
            }
            if (this.routePath != null)
            {
                // Startup receives GameTime, so a path stopped at 10 with 5 elapsed and resumed at
                // 13 starts 8 in; elapsedTime must take GameTime before stopTime is zeroed, or the
                // paused span would be lost.
                this.moveModule.Startup(this.routePath.GameTime);
                this.routePath.elapsedTime = this.routePath.GameTime;
                this.routePath.stopTime = 0f;
            }
            // AfterSetup runs only after the module has started, so events can read its starting
            // state.
            foreach (navRouteEvent current2 in this.routeEvent)
            {
                current2.AfterSetup();
            }
            this.targetObject.pos = this.moveModule.Position;
            this.state = PathScriptState.ExecutePath;
            // Taking the snapshot here keeps the next BackupUpdate from reapplying what Setup just
            // set.
            this.backupRoutePathId = this.targetObject.routepathid;
            this.backupSpeed = this.targetObject.speed;
            this.backupRoundtrip = this.targetObject.roundtrip;
            this.backupLoop = this.targetObject.loop;
        }

        private void ExecutePath()
        {
            // waitExecute reflects the previous pass, so an event entering a waiting state stops
            // movement from the next call on.
            if (this.waitExecute)
            {
                this.ExecuteAlwaysEvent();
                return;
            }
            this.BackupUpdate();
            this.moveModule.Update();
            if (this.targetObject.pos != this.moveModule.Position)
            {
                this.targetObject.pos = this.moveModule.Position;
                // The object's height is added on top of the module's z.
                this.targetObject.pos.z = this.targetObject.pos.z + this.targetObject.height;
                this.targetObject.rot = this.moveModule.Rotation;
                this.targetObject.update = true;
            }
            if (this.routePath != null)
            {
                // Keeps the path's elapsed time in step, so Destroy and a later Setup see current
                // progress.
                this.routePath.elapsedTime = this.moveModule.ElapsedTime;
            }
            this.ExecuteAlwaysEvent();
        }

        private void ExecuteAlwaysEvent()
        {
            // Recomputed on each pass: the script waits if any event's top state is Wait, Stop or
            // EventDiscovery.
            this.waitExecute = false;
            if (this.routeEvent != null)
            {
                for (int i = 0; i < this.routeEvent.Count; i++)
                {
                    navRouteEvent navRouteEvent = this.routeEvent[i];
                    navRouteEvent.Update(this);
                    if (navRouteEvent.IsWait())
                    {
                        this.waitExecute = true;
                    }
                }
            }
        }

        private void ExecuteEvent()
        {
        }

        private void Finish()
        {
            // Finish falls back to Standby, where only events run.
            this.state = PathScriptState.Standby;
        }
    }
}
