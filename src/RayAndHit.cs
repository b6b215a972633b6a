/*
 * Groups a ray, its raycast hit, and damage and force values into one object.
 */
using UnityEngine;

public class RayAndHit {
    public Ray ray;
    public RaycastHit hit;
    public float damage;
    public float force;

    public RayAndHit(Ray ray, RaycastHit hit, float damage, float force)
    {
        this.ray = ray;
        this.hit = hit;
        this.damage = damage;
        this.force = force;
    }
}
