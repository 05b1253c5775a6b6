/*
 * Scripted actions register with an ActionGroup as they are constructed, and the group then
 * forwards Tick and Render to each action in the order they were created. ActionLockCamera is one
 * such action; it copies its lock flag onto the game manager on every tick.
 */
using System.Collections.Generic;

namespace iBM_XNA
{
    public class ActionScript
    {
        public int _id;

        public ActionScript(ActionGroup group)
        {
            // Registration happens here, so creating any subclass is enough for the group to run
            // it.
            group._actions.Add(this);
        }

        public virtual void Tick()
        {
        }

        public virtual void Render()
        {
        }
    }

    public class ActionGroup
    {
        public List<ActionScript> _actions;

        public ActionGroup()
        {
            _actions = new List<ActionScript>();
        }

        public void Tick()
        {
            foreach (ActionScript action in _actions)
            {
                action.Tick();
            }
        }

        public void Render()
        {
            foreach (ActionScript action in _actions)
            {
                action.Render();
            }
        }
    }

    public class ActionLockCamera : ActionScript
    {
        private GameManager _gameManager;
        public bool _bLock;

        public ActionLockCamera(GameManager gameManager, ActionGroup group, bool bLock)
            : base(group)
        {
            _gameManager = gameManager;
            _bLock = bLock;
        }

        public override void Tick()
        {
            // A null manager makes the tick do nothing.
            if (_gameManager != null)
            {
                _gameManager._bLockedCamera = _bLock;
            }
        }
    };
}
