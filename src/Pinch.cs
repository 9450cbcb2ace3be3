/*
 * Handles a two-finger gesture. The midpoint of the fingers drives a Pan, and the change in finger
 * spread moves the camera along its view axis, keeping its ground distance between MAX_ZOOM_IN and
 * MAX_ZOOM_OUT.
 */
using UnityEngine;

public class Pinch
{
    public const float DEFAULT_ZOOM = 900f;
    public const float MAX_ZOOM_IN = 300f;
    public const float MAX_ZOOM_OUT = 2500f;
    
    const float ZOOM_SPEED = 1400f;
    
    Vector3 _finger1;
    Vector3 _finger2;
    Vector3 _midPoint;
    
    Pan _pan;
    
    public Pinch(Vector3 finger1, Vector3 finger2)
    {
        _finger1 = finger1;
        _finger2 = finger2;
        _midPoint = Vector3.Lerp(_finger1, _finger2, .5f);
        _pan = new Pan(_midPoint);
    }
    
    public void movement(Vector3 finger1, Vector3 finger2)
    {
        Vector3 midPoint = Vector3.Lerp(finger1, finger2, .5f);
        _pan.panOccurder(midPoint);
        
		float oldDistance 			= Vector3.Distance(_finger1, _finger2);
		float currentDistance 		= Vector3.Distance(finger1, finger2);
		// A spread growing from 200 to 250 gives -0.25, which times ZOOM_SPEED is -350, so the
		// target distance shrinks and the camera zooms in.
		float distanceDifference 	= 1f - ( currentDistance / oldDistance );
		float zoomSpeed 			= distanceDifference * ZOOM_SPEED;
        
		RaycastHit hit;
		// The current zoom is the ray's hit distance along the view axis against layer 10.
		Physics.Raycast (Camera.main.transform.position, Camera.main.transform.TransformDirection(Vector3.forward), out hit, 3000, 1 << 10);
        float oldZoomValue = hit.distance;
        float newZoomValue = Mathf.Clamp(hit.distance + zoomSpeed, MAX_ZOOM_IN, MAX_ZOOM_OUT);
        
        // Starting from 900 with -350, the new value is 550 and the camera moves 350 forward.
        // Steps of 0.5 or less are ignored.
        float zoomSpeedCorrected = oldZoomValue - newZoomValue; 
        
        if (Mathf.Abs(zoomSpeedCorrected) > .5f)
        {
            Camera.main.transform.Translate (0, 0, zoomSpeedCorrected); 
            // Normalised zoom: a distance of 550 gives about 0.11, so setPinch receives about
            // 0.89.
            float pinchAmount = ((newZoomValue - MAX_ZOOM_IN) / (MAX_ZOOM_OUT - MAX_ZOOM_IN));
            GameObject.Find("Parallax").GetComponent<Parallaxer>().setPinch(1 - pinchAmount);
        }
        
        Pan.panRestrict();
        
        // Stored so the next call compares the spread with this frame, not with the start of the
        // gesture.
        _finger1 = finger1;
        _finger2 = finger2;
    }
    
    public void endPinch()
    {
        CameraSetterUpper.saveZoom();
        _pan.panEnded();
    }
    
    public void killTween()
    {
        _pan.killMoment();
    }
}
