/*
 * This component is empty, so its only effect is requiring an AudioSource.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource))]
public class MovieManager : MonoBehaviour
{
}
