/*
 * Each frame sets this object's local scale to 1 on x and y and to the target's local x scale on
 * z.
 */
using UnityEngine;

public class ParticleResize_ScaleZCompensation : MonoBehaviour {

    [SerializeField]
    Transform target;

    void Update()
    {
        Vector3 v = Vector3.one;
        v.z = target.localScale.x;

        this.transform.localScale = v;
    }

}
