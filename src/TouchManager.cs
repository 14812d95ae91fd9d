using UnityEngine;

public class TouchManager : Singleton<TouchManager>
{
    public enum Gestures
    {
        None,
        Tap,
        DoubleTap,
        SwipeLeft,
        SwipeRight,
        SwipeUp,
        SwipeDown
    }

    // Gesture distances (swipe tolerance, kill deltas) count in twentieths of the screen's shorter side.
    private const float distanceUnit = 0.05f;

    private Gestures currentGesture = Gestures.None;
    private Vector2 delta;
    private float polledAt = -1f;

    private bool pressed;
    private bool pressIsTouch;
    private float pressTime;
    private Vector2 pressPos;
    private Vector2 lastPos;
    private bool swiped;
    private bool tapKilled;

    private bool tapPending;
    private bool tapIsTouch;
    private float tapTime;
    private Vector2 tapPos;

    // A gesture lives for the frame it is recognised in, unless HandleGesture consumes it first.
    public Gestures CurrentGesture
    {
        get
        {
            Poll();
            return currentGesture;
        }
    }

    public void HandleGesture()
    {
        Poll();
        currentGesture = Gestures.None;
    }

    public Vector2 GetDelta()
    {
        Poll();
        return delta;
    }

    void Update()
    {
        Poll();
    }

    // Reads the input once per frame, whichever of Update or a caller comes first.
    void Poll()
    {
        float _now = Time.unscaledTime;
        if (polledAt == _now)
        {
            return;
        }
        polledAt = _now;
        currentGesture = Gestures.None;
        delta = Vector2.zero;

        GameParameters _params = Singleton<GameParameters>.Instance;
        float _unit = Mathf.Max(1f, Mathf.Min(Screen.width, Screen.height) * distanceUnit);
        bool _isTouch = Input.touchCount > 0;
        bool _down;
        bool _up;
        Vector2 _pos;
        if (_isTouch)
        {
            Touch _touch = Input.touches[0];
            _pos = _touch.position;
            _down = _touch.phase == TouchPhase.Began;
            _up = _touch.phase == TouchPhase.Ended || _touch.phase == TouchPhase.Canceled;
        }
        else
        {
            _pos = Input.mousePosition;
            _down = Input.GetMouseButtonDown(0);
            _up = Input.GetMouseButtonUp(0);
        }

        // A press whose device changed (touch lost, or a touch during a click) ends without a gesture.
        if (pressed && pressIsTouch != _isTouch)
        {
            pressed = false;
        }

        if (_down)
        {
            if (tapPending && (tapIsTouch != _isTouch || _now - tapTime > DoubleWait(_params, tapIsTouch)))
            {
                tapPending = false;
            }
            pressed = true;
            pressIsTouch = _isTouch;
            pressTime = _now;
            pressPos = _pos;
            lastPos = _pos;
            swiped = false;
            tapKilled = false;
        }
        else if (pressed)
        {
            delta = (_pos - lastPos) * (pressIsTouch ? _params.TouchSensibilityRatio : _params.MouseSensibilityRatio);
            lastPos = _pos;
        }

        if (pressed)
        {
            Vector2 _travel = _pos - pressPos;
            if (_travel.magnitude / _unit > _params.DeltaToKillTap)
            {
                tapKilled = true;
            }
            // The mouse pointer must stay near the first click; a finger only must not slide on its second tap.
            Vector2 _fromTap = pressIsTouch ? _travel : _pos - tapPos;
            if (tapPending && _fromTap.magnitude / _unit > DoubleKill(_params, pressIsTouch))
            {
                tapPending = false;
            }
            if (!swiped && _travel.magnitude / _unit > _params.SwipeTolerance)
            {
                swiped = true;
                tapPending = false;
                currentGesture = SwipeOf(_travel);
            }
            if (_up)
            {
                pressed = false;
                if (swiped || tapKilled || _now - pressTime > _params.TapWait)
                {
                    tapPending = false;
                }
                else if (tapPending)
                {
                    tapPending = false;
                    currentGesture = Gestures.DoubleTap;
                }
                else
                {
                    tapPending = true;
                    tapIsTouch = pressIsTouch;
                    tapTime = _now;
                    tapPos = _pos;
                    currentGesture = Gestures.Tap;
                }
            }
        }
        else if (tapPending)
        {
            if (_now - tapTime > DoubleWait(_params, tapIsTouch)
                || (!tapIsTouch && !_isTouch && (_pos - tapPos).magnitude / _unit > _params.DeltaToKillDT))
            {
                tapPending = false;
            }
        }
    }

    float DoubleWait(GameParameters _params, bool _touch)
    {
        return _touch ? _params.DoubleTapWait : _params.DoubleClickWait;
    }

    float DoubleKill(GameParameters _params, bool _touch)
    {
        return _touch ? _params.DeltaToKillDTTouch : _params.DeltaToKillDT;
    }

    Gestures SwipeOf(Vector2 _move)
    {
        if (Mathf.Abs(_move.x) >= Mathf.Abs(_move.y))
        {
            return _move.x > 0 ? Gestures.SwipeRight : Gestures.SwipeLeft;
        }
        return _move.y > 0 ? Gestures.SwipeUp : Gestures.SwipeDown;
    }
}
