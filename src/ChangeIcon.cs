/*
 * An empty MonoBehaviour that declares no fields or methods, so attaching it adds no behaviour.
 */
using UnityEngine;

public class ChangeIcon : MonoBehaviour {
}
