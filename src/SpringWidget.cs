/*
 * Drives the target's local position with a two-axis spring. Each Update steps x and y through
 * WelleniaMath.calcDampedSimpleHarmonicMotion, using the origin from Init as the goal, and
 * ApplyForce kicks the shared velocity. Init should run first; until then origin and position are
 * zero. z always stays zero.
 */
using UnityEngine;

public class SpringWidget : MonoBehaviour {
    public GameObject target;
    
    public float angularFrequency;
    public float dampingRatio;
    public float strength;

    private Vector2 springVelocity;
    private Vector2 originLocalPos;
    private Vector3 localPos = Vector3.zero;

    public void Init(Vector2 originLocalPos) {
        this.originLocalPos = originLocalPos;
        this.localPos = originLocalPos;
    }

    void Update() {

        WelleniaMath.calcDampedSimpleHarmonicMotion(ref this.localPos.x, ref this.springVelocity.x, originLocalPos.x, Time.deltaTime, this.angularFrequency, this.dampingRatio);
        WelleniaMath.calcDampedSimpleHarmonicMotion(ref this.localPos.y, ref this.springVelocity.y, originLocalPos.y, Time.deltaTime, this.angularFrequency, this.dampingRatio);
        this.target.transform.localPosition = this.localPos;
    }

    public void ApplyForce(Vector3 direction) {
        // Only x and y of the direction count; e.g. (3,4,9) becomes (0.6,0.8) times strength.
        this.springVelocity += ((Vector2)direction).normalized * strength;
    }
}
