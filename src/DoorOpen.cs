/*
 * Plays the door's Open and Close animator triggers. An open request while the door is already
 * open only refreshes currentOpenTime, so a single closing coroutine runs per opening and closes
 * the door once openTime seconds pass with no new request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DoorOpen : MonoBehaviour
{
    private Animator anim;

    public bool opened;
    public float openTime = 3f;
    public float currentOpenTime;

    public float doorOpenedAt;
    // Start is called before the first frame update
    void Start()
    {
        anim = this.gameObject.GetComponent<Animator>();
    }


    public void openTheDoor()
    {
        currentOpenTime = Time.time;
        if (!opened)
        {
            doorOpenedAt = Time.time;
            // Clears any pending Close trigger so the animator does not close the door right after
            // opening.
            anim.ResetTrigger("Close");
            anim.SetTrigger("Open");
            StartCoroutine(tryToCloseTheDoor());
            opened = true;
        }

    }
    public void closeTheDoor()
    {
        anim.ResetTrigger("Open");
        anim.SetTrigger("Close");
        opened = false;
    }


    IEnumerator tryToCloseTheDoor()
    {
        // Each pass sleeps for the time that remains of openTime since the latest request. For
        // example, a request at t=10 refreshed at t=12 keeps the door open until t=15.
        while (Time.time - currentOpenTime < openTime)
        {
            yield return new WaitForSeconds(openTime - (Time.time - currentOpenTime));
        }

        closeTheDoor();
    }
}
