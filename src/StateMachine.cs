/// <summary>
/// Holds one State at a time; toState exits the current state and enters a new one.
/// </summary>
public class StateMachine
{
    protected State _state;

    /// <summary>
    /// Exits the current state, then makes and enters a T; returns it.
    /// </summary>
    public State toState<T>() where T : State, new()
    {
        if (_state != null)
        {
            _state.exit();
        }
        T next = new T();
        next._machine = this;
        _state = next;
        next.enter();
        return next;
    }

    /// <summary>
    /// Exits the current state and leaves the machine without one.
    /// </summary>
    public virtual void dispose()
    {
        if (_state != null)
        {
            State last = _state;
            _state = null;
            last.exit();
        }
    }

    public class State
    {
        public StateMachine _machine;

        public virtual void enter()
        {
        }

        public virtual void exit()
        {
        }
    }
}
