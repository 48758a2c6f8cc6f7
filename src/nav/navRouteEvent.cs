/*
 * Base for events attached to a navPathScript: each keeps a stack of states, and the top one
 * decides which hook runs on every Update and whether the script waits. Subclasses override the
 * Event hooks and push or pop states with NextEvent and EndEvent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace nav
{
    public class navRouteEvent
    {
        public enum State
        {
            None,
            Travel,
            Wait,
            Stop,
            EventDiscovery,
            Battle,
        };

        protected navPathScript script;
        protected Stack<State> stackState = new Stack<State>();

        public navRouteEvent()
        {
            // Every event begins with Travel on the stack.
            this.StateInit();
        }

        // イベント中に新しいステートの発生
        public void NextEvent(State state)
        {
            // Does nothing on an empty stack or when the state is already on top, so a repeated
            // request pushes only one entry.
            if (stackState == null || stackState.Count == 0) return;
            if (stackState.Peek() == state) return;
            stackState.Push(state);
        }

        // イベント終了要求 
        public void EndEvent()
        {
            // Pop on an empty stack throws InvalidOperationException.
            stackState.Pop();
        }

        // ウェイトしているか
        public bool IsWait()
        {
            if (this.stackState.Count > 0)
            {
                var type = this.stackState.Peek();
                // Travel and Battle do not pause movement.
                if (type == State.Wait || type == State.Stop || type == State.EventDiscovery)
                {
                    return true;
                }
            }
            return false;
        }

        // アップデート通知（強制実行するためにビルトインは不可）
        public virtual void Update(navPathScript script)
        {
            this.script = script;
            if (this.stackState.Count > 0)
            {
                var event_type = this.stackState.Peek();
                // None has no hook, so an event with None on top does nothing.
                switch (event_type)
                {
                    case State.Travel:
                        this.EventTravel();
                        break;
                    case State.Wait:
                        this.EventWait();
                        break;
                    case State.Stop:
                        this.EventStop();
                        break;
                    case State.Battle:
                        this.EventBattle();
                        break;
                    case State.EventDiscovery:
                        this.EventDiscovery();
                        break;
                }
            }
        }

        // 移動開始時に通知
        public virtual void Setup(navPathScript script)
        {
            this.script = script;
        }

        // Setup後に通知
        public virtual void AfterSetup()
        {

        }

        // ステータス初期化（自由に通知して構わないが、コンストラクタからは呼び出すように）
        public void StateInit()
        {
            this.stackState.Clear();
            this.stackState.Push(State.Travel);
        }

        public void StateClear()
        {
            // Leaves the stack empty, so NextEvent is ignored until StateInit runs again.
            this.stackState.Clear();
        }

        protected virtual void EventTravel() { }
        protected virtual void EventBattle() { }
        protected virtual void EventWait() { }
        protected virtual void EventStop() { }
        protected virtual void EventDiscovery() { }
    }
}
