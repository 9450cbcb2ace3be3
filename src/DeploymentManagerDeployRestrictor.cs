using UnityEngine;
using System.Collections.Generic;
using System;
using Holoville.HOTween;

#region description
/*
 Restricts deploying to specific areas of the map as well as usage limits to those areas.

    // This places a position with two uses at (42,42,42).
    r.addDeployPosition(new Vector3(42, 42, 42), 4, 2);

    // This places an unlimited use position at (23,23,23)
    r.addDeployPosition(new Vector3(23,23,23), 4);

    // This places a position that has 5 deploy points. Ships can be deployed through this point until those points are consumed.
    r.addDeployPosition(new Vector3(11, 11, 11), 4, -1, 5);
*/
#endregion

public class DeploymentManagerDeployRestrictor {

    private DeploymentManager _deploymentManager; 
    private List<DeploymentRestriction> _locations;


    /// <summary>
    /// Used to track deployment availability
    /// </summary>
    /// <param name="deploymentManager">Instance of the deployment manager</param>
    public DeploymentManagerDeployRestrictor(DeploymentManager deploymentManager) {
        _deploymentManager = deploymentManager;
        _locations = new List<DeploymentRestriction>();
    }

    /// <summary>
    /// Creates a new deployment position, consolidated with a define number of uses and/or deploy points. If the position has
    /// no more uses or deploy points, it will be deleted.
    /// </summary>
    /// <param name="position">Position of where user can deploy</param>
    /// <param name="radius">Radius around the position</param>
    /// <param name="uses">Optional: amount of times this position can be used.</param>
    /// <param name="deployPoints">Optional: amount of deploy points available for this position.</param>
    /// <returns>An instance of DeploymentRestriction used to access that position.</returns>
    public DeploymentRestriction addDeployPosition(Vector3 position, float radius, int uses = -1, int deployPoints = -1) {
        DeploymentRestriction res = new DeploymentRestriction(position, radius, uses, deployPoints);
        _locations.Add(res);
        return res;
    }

    /// <summary>
    /// Consumes uses and deploy points from the first position at the location that can accommodate them.
    /// </summary>
    /// <param name="location">Location that's being deployed to.</param>
    /// <param name="uses">Uses to consume.</param>
    /// <param name="deployPoints">Deploy points to consume.</param>
    public void consume(Vector3 location, int uses, int deployPoints) {
        DeploymentRestriction del = null;
        // Only the first position in list order that contains the point and can cover the cost is
        // charged; overlapping positions later in the list are untouched even if they could also
        // pay.
        foreach (DeploymentRestriction r in _locations) {
           if (r.inRadius(location) && r.canAccomodate(uses, deployPoints)) {
               r.consume(uses, deployPoints);
               // A position is removed once its uses reach zero or its remaining deploy points
               // fall below the cheapest deployment cost, since nothing could be deployed through
               // it after that.
               if (r.isConsumed()) {
                   del = r;
               }
               break;
           }
        }

        // Removal waits until after the loop because removing from _locations while enumerating it
        // would throw.
        if (del != null) {
            removeDeployPosition(del);
        }
    }

    /// <summary>
    /// Deletes a specified restrictor.
    /// </summary>
    /// <param name="r">Instance of a DeploymentRestrictor</param>
    public void removeDeployPosition(DeploymentRestriction r) {
        r.dispose();
        _locations.Remove(r);
    }

    /// <summary>
    /// Remove any restrictions that have been placed
    /// </summary>
    public void removeAllDeployPositions() {
        foreach (DeploymentRestriction r in _locations) {
            r.dispose();
        }
        // The list is replaced rather than cleared after disposing each entry, so any caller still
        // holding the old list keeps a list whose positions have had their objects destroyed.
        _locations = new List<DeploymentRestriction>();
    }

    /// <summary>
    /// Used to determine if there are any adequate places to deploy.
    /// </summary>
    /// <param name="location">Location that's being queried</param>
    /// <param name="uses">Uses that are being queried. -1 used if the query doesn't need to verify the use aspect.</param>
    /// <param name="deployPoints">Deploy points that are being queried.</param>
    public bool isRestricted(Vector3 location, int uses, int deployPoints) {
        // With no positions registered, deployment is unrestricted everywhere; once at least one
        // exists, every point outside all usable positions is restricted.
        if (_locations.Count == 0) { // User has not placed any restriction. EARLY EXIT!
            return false;
        }
        // A location is allowed if any single position both contains it and can cover the full
        // cost on its own; costs are never split across positions.
        foreach (DeploymentRestriction r in _locations) {
            if (r.inRadius(location) && r.canAccomodate(uses, deployPoints)) {
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Cleanup
    /// </summary>
    public void dispose () {
        removeAllDeployPositions();
    }


    /// <summary>
    /// Represents a deployment position and its restrictions.
    /// </summary>
    public class DeploymentRestriction {
        private Vector3 _location;
        private float _radius;
        /// <summary>
        /// A value of -1 for uses or deploy points means unlimited; the *Start copies keep the
        /// initial amounts so the bar can show the remaining fraction.
        /// </summary>
        private int _uses;
        private int _usesStart;
        private int _deployPoints;
        private int _deployPointsStart;
        private GameObject _g;
        private UILabel _text;
        private UIProgressBar _bar;
        private bool _firstSetText = true;


        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="location">The location of where this position is</param>
        /// <param name="radius">The radius from this location that can use this position</param>
        /// <param name="uses">If there are any uses 'limits' set. -1 means unlimited</param>
        /// <param name="deployPoints">If there are any deploy points 'limits' set. -1 means unlimited</param>
        public DeploymentRestriction(Vector3 location, float radius, int uses = -1, int deployPoints = -1) {
            _location = location;
            _radius = radius;
            _uses = uses;
            _usesStart = uses;
            _deployPoints = deployPoints;
            _deployPointsStart = deployPoints;
            // Each restriction owns a scene object built by the ItemFactory module; dispose
            // destroys it, so every restriction must be disposed when dropped.
            _g = Game.CONTROLLER.context.getModule<ItemFactory>().createDeploymentPosition(_location, _radius);
            _text = _g.GetComponentInChildren<UILabel>();
            _bar = _g.GetComponentInChildren<UIProgressBar>();
            updateValues();
        }

        /// <summary>
        /// Updates UI
        /// </summary>
        void updateValues() {
            // Deploy points take priority over uses for the display; uses are shown only when
            // deploy points are unlimited. Example: 3 of 5 points left gives a bar value of 0.6.
            if (_deployPointsStart != -1) {
                float progress = (float)_deployPoints / (float)_deployPointsStart;
                setProgress(progress);
                setText(_deployPoints);
            } else if (_usesStart != -1) {
                float progress = (float)_uses / (float)_usesStart;
                setProgress(progress);
                setText(_uses);
                _text.text = _uses.ToString();
            } else {
                _bar.value = 1;
                _text.text = "∞";
            }
        }

        void setText(int i) {
            // The first call sets the label directly because there is no earlier number to tween
            // from; later calls parse the current label text as the start value, so the label must
            // hold a plain integer at that point.
            if (_firstSetText) {
                _text.text = i.ToString();
                _firstSetText = false;
            } else {
                new LabelNumericTween(_text, Convert.ToInt32(_text.text), i);
            }
        }

        void setProgress(float p) {
            // The bar tweens to its new value over one second instead of jumping there.
            HOTween.To(_bar, 1f, "value", p);
        }

        /// <summary>
        /// Is a point inside this restriction radius?
        /// </summary>
        /// <param name="v">A position in the world space to test.</param>
        public bool inRadius(Vector3 v) {
            return Vector3.Distance(v, _location) <= _radius;
        }

        /// <summary>
        /// Remove this instance.
        /// </summary>
        public void dispose() {
            MonoBehaviour.Destroy(_g);
        }

        /// <summary>
        /// A consumption indicating associated. Updates UI.
        /// </summary>
        /// <param name="uses">Amoutn of charges consumed.</param>
        /// <param name="deployPoints">Amount of deploy points the this position was used for.</param>
        public void consume(int uses = -1, int deployPoints = -1) {
            // Consumption is skipped for an unlimited counter, and also when the caller passes -1
            // for that counter.
            if (_uses != -1 && uses != -1) {
                _uses -= uses;
            }
            if (_deployPoints != -1 && deployPoints != -1) {
                _deployPoints -= deployPoints;
            }
            updateValues();
        }

        /// <summary>
        /// Can this position accomodate the following uses and deploy points?
        /// </summary>
        /// <param name="uses">Will this position's charge accomodate the amount required?</param>
        /// <param name="deployPoints">Will this position's deploy point accomodate the amount required?</param>
        public bool canAccomodate(int uses, int deployPoints) {
            return canAccomodateUses(uses) && canAccomodateDeployPoint(deployPoints);
        }
        bool canAccomodateUses(int uses) {
            // Example: with 2 uses left a request for 2 passes and a request for 3 fails; -1
            // stored means always allowed. A requested -1 always passes against a limited counter.
            return (_uses == -1 || !(_uses < uses));
        }
        bool canAccomodateDeployPoint(int deployPoints) {
            return (_deployPoints == -1 || !(_deployPoints < deployPoints));
        }


        /// <summary>
        /// Has this consumable been fully consumed?
        /// </summary>
        /// <returns>True if this consumable has been fully consumed</returns>
        public bool isConsumed() {
            // Reaching zero uses counts as consumed even when deploy points remain. Deploy points
            // count as consumed once they are below the cheapest deployment cost, not just at
            // zero. Example: 2 points left with a cheapest cost of 3 is consumed.
            return _uses == 0 || (_deployPoints != -1 && _deployPoints < Game.CONTROLLER.context.getModule<DeploymentManager>().availability.cheapestDeploymentCost);
        }
    }
}
