/*
 * Declares an empty Unity component that adds no behavior when attached.
 */
using UnityEngine;
using UnityEngine.UI;

public class HorseJockeyColorHelper : MonoBehaviour {
}
