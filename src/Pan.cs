/*
 * Turns screen-space drag positions into camera movement on the horizontal plane, and adds a flick
 * momentum when the drag ends. The constructor grabs the ground point under the first touch. Each
 * panOccurder call then shifts the camera by the gap between that grabbed point and the point now
 * under the finger. panEnded derives a per-frame velocity from the last two samples and lets it
 * decay frame by frame. Every move is bounds-checked, clamped and mirrored into the parallax
 * layer.
 */
using System;
using UnityEngine;

public class Pan
{
    /// <summary>
    /// One timestamped screen sample; pushPoint keeps only the latest two.
    /// </summary>
    struct PanPoint
    {
        public Vector3 point;
        public DateTime time;
    }
    
    static private float Z_MIN_IN = -1250;
    static private float Z_MAX_IN = 950;
    static private float X_MIN_IN = -1250;
    static private float X_MAX_IN = 950;
    
    static private float Z_MIN_OUT = -1950;
    static private float Z_MAX_OUT = -500;
    static private float X_MIN_OUT = -1950;
    static private float X_MAX_OUT = -500;
    
    /// <summary>
    /// Running sum of screen-space distance between consecutive samples, added to only when the
    /// finger actually moved.
    /// </summary>
    public float distance;
    
    private PanPoint _panPointUltimate;
    private PanPoint _panPointPenultimate;
    /// <summary>
    /// Per-frame world offset for the flick; applyMoment shrinks it by 10% each frame.
    /// </summary>
    private Vector3 _moment;
    /// <summary>
    /// Ground hit under the first touch, set once and never moved, so every pan is measured against
    /// it.
    /// </summary>
    private Vector3 _controlPoint;
    private Parallaxer _parallaxer;
    
    public Pan(Vector3 initialPosition) 
    {
        Ray ray = Camera.main.ScreenPointToRay(initialPosition);
        RaycastHit hit;
        // The mask 1 << 10 limits the ray to layer 10, with a reach of 10000 units.
        Physics.Raycast(ray, out hit, 10000, 1 << 10);
        _controlPoint = hit.point;
        
        pushPoint(initialPosition);
        
        _parallaxer = GameObject.Find("Parallax").GetComponent<Parallaxer>();
    }

    /// <summary>
    /// Bounds blend from the zoomed-in limits to the zoomed-out limits by
    /// CameraSetterUpper.distanceLerp(). At 0.5, Z_MIN is -1600 and Z_MAX is 225, and the int cast
    /// truncates toward zero.
    /// </summary>
    private static int Z_MIN { get { return (int)Mathf.Lerp(Z_MIN_IN, Z_MIN_OUT, CameraSetterUpper.distanceLerp()); } }
    private static int Z_MAX { get { return (int)Mathf.Lerp(Z_MAX_IN, Z_MAX_OUT, CameraSetterUpper.distanceLerp()); } }
    private static int X_MIN { get { return (int)Mathf.Lerp(X_MIN_IN, X_MIN_OUT, CameraSetterUpper.distanceLerp()); } }
    private static int X_MAX { get { return (int)Mathf.Lerp(X_MAX_IN, X_MAX_OUT, CameraSetterUpper.distanceLerp()); } }
    
    public void panOccurder(Vector3 newPosition)
    {
        pushPoint(newPosition);
        
        float dist = Vector3.Distance(_panPointPenultimate.point, _panPointUltimate.point);
        // A repeated screen position is skipped, so no raycast or camera move happens for it.
        if (dist > 0)
        {
            distance += dist;
            
            Ray ray = Camera.main.ScreenPointToRay(newPosition);
            RaycastHit hit;
            Physics.Raycast(ray, out hit, 10000, 1 << 10);
            Vector3 _tempControlPoint = hit.point;
            
            // Moving the camera by this offset brings the grabbed ground point back toward the
            // spot under the finger.
            Vector3 pan = _controlPoint - _tempControlPoint;
            applyPan(pan);
        }
    }
    
    public void panEnded(bool applyMoment = true)
    {
        if (applyMoment)
        {
            Ray ray = Camera.main.ScreenPointToRay(_panPointUltimate.point);
            RaycastHit hit;
            Physics.Raycast(ray, out hit, 10000, 1 << 10);
            Vector3 startPoint = hit.point;
            
            ray = Camera.main.ScreenPointToRay(_panPointPenultimate.point);
            Physics.Raycast(ray, out hit, 10000, 1 << 10);
            Vector3 endPoint = hit.point;
            
            // Penultimate minus ultimate points opposite to the finger's last motion, which
            // matches the sign of the drag pan.
            Vector3 totalDistance = endPoint - startPoint;
            if (totalDistance.magnitude == 0)
            {
                return;
            }

            TimeSpan timeDiff = _panPointUltimate.time - _panPointPenultimate.time;
            double panRatio = timeDiff.TotalMilliseconds;		// use when vectors are in world coords
            // Rescales the motion to 15 ms worth, so 30 world units over 20 ms become 22.5 per
            // frame. A zero time gap makes the factor infinite, and applyPan drops any move whose
            // x or z is infinite.
            totalDistance *= 15 / (float)panRatio;
            _moment = totalDistance;
            this.applyMoment();
        }
    }

    public void killMoment()
    {
        // The already scheduled applyMoment then applies a zero move and stops rescheduling.
        _moment = Vector3.zero;
    }
    
    private void applyPan(Vector3 pan)
    {
        Vector3 oldPosition = Camera.main.transform.position;
        
        if (float.IsInfinity(pan.x) || float.IsInfinity(pan.z)) { return; }
        // A move that would leave the bounds is dropped whole, not shortened.
        if (!allowedMovement(Camera.main.transform.position + pan)) { return; }
        Camera.main.transform.position += pan;
        
        panRestrict();
        
        Vector3 newPosition = Camera.main.transform.position;
        Vector3 parallaxDelta = oldPosition - newPosition;
        // The camera delta is rotated into the parallax layer's frame before its axes are remapped
        // below.
        parallaxDelta = Quaternion.Euler(-45.0f, -45.0f, 0) * parallaxDelta;
        parallaxDelta.y = parallaxDelta.z;  // so that y doesn't change. because unity.
        parallaxDelta.z = 0;                // so that we don't go up and down as we pan. because us.
        parallaxDelta *= -1;                // so that you're going in the right direction. because unity, again.
        _parallaxer.pan(parallaxDelta);
    }
    
    public static bool allowedMovement(Vector3 position)
    {
        if (position.z > Z_MAX || position.z < Z_MIN || position.x > X_MAX || position.x < X_MIN) { return false; }
        return true;
    }
    
    public static void panRestrict()
    {
        Vector3 action = Camera.main.transform.position;
		// Only x and z are clamped; the camera height is left alone.
		action.x = Mathf.Clamp( action.x, X_MIN, X_MAX );
		action.z = Mathf.Clamp( action.z, Z_MIN, Z_MAX );
		Camera.main.transform.position = action;
    }
    
    private void applyMoment()
    {
        applyPan(_moment);
        _moment *= 0.9f;
        // Rescheduling stops once every component is at most 0.5, so a start of 22.5 fades out
        // after 37 frames.
        if (Math.Abs(_moment.x) > .5 || Math.Abs(_moment.y) > .5 || Math.Abs(_moment.z) > .5)
        {
            Game.SINGLETON.WaitOneFrame(applyMoment);
        }
    }
    
    private void pushPoint(Vector3 pos)
    {
        // The constructor's push leaves the penultimate sample at its default value until the
        // first panOccurder call.
        _panPointPenultimate = _panPointUltimate;
        _panPointUltimate.time = DateTime.Now;
        _panPointUltimate.point = pos;
    }
}
