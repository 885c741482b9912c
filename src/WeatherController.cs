/*
 * Declares an empty MonoBehaviour component with no members.
 */
using UnityEngine;

public class WeatherController : MonoBehaviour
{
}
