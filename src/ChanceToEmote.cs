using System;
using UnityEngine;
using System.Collections;

public class ChanceToEmote : MonoBehaviour {

    Animator anim;
    public GameObject[] bubble;
    public GameObject checkIfActorIsActive;
    private CameraSwitchScreen cameraswitchscreen;
    private Coroutine coroutine;
    private bool initiateTyping = false;

    public float frequency;
    public int chance;

	// Use this for initialization
	void Awake () {
	    anim = GetComponent<Animator>();
	    cameraswitchscreen = GameObject.FindGameObjectWithTag("Event").GetComponent<CameraSwitchScreen>();

            if(frequency == 0)
                frequency = 8;

            if(chance == 0)
                chance = 8;
            
	}

    private void OnEnable()
    {
        coroutine = StartCoroutine("RandomChanceToEmote");
    }

    private void OnDisable()
    {
        StopCoroutine(coroutine);
    }

    IEnumerator RandomChanceToEmote()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0, 100) / 100f);
         while(true)
         {
                float randomNumber = UnityEngine.Random.Range(0,100);

                //Resets the triggers of any emotion animations, this for if the the cumulocity data changes or the actor goes and does something else in between
                if (HasParameter("Emotion", this.anim))
                {
                    anim.ResetTrigger("Emotion");
                    anim.SetTrigger("Loop");
                }
                else if (HasParameter("Emotion1", this.anim))
                {
                    anim.ResetTrigger("Emotion1");
                    anim.ResetTrigger("Emotion2");
                    anim.ResetTrigger("Emotion3");
                    anim.SetTrigger("Loop");
                }

                //Resumes to sitting/laying behaviour after a bit to simulate reading
                if (!initiateTyping)
                {
                    initiateTyping = true;
                    //This means the SeatedIdle animation will be ongoing afterwards
                    if (HasParameter("Loop", this.anim))
                        anim.ResetTrigger("Loop");

                    //This means the TypingIdle animation will be ongoing afterwards
                    if (HasParameter("Type", this.anim))
                        anim.SetTrigger("Type");
                }

                //If their number is larger than their chance in the inspector, wait for a second and continue the loop
                if (randomNumber > this.chance)
                {
                    yield return new WaitForSeconds(1f);
                    continue;
                }
                else //or Emote
                {
                    Emote();

                    float timeSinceEmote = Time.time;
                    while (Time.time-timeSinceEmote <= frequency)
                    {
                        updateBubbleRot();
                        yield return new WaitForSeconds(frequency);
                    }

                }
         }
    }

    public static bool HasParameter(string paramName, Animator animator)
    {
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName)
                return true;
        }
        return false;
    }





    public void Emote()
    {
        //Lucky students get a special animation for being pointed to!
        if (HasParameter("Emotion1", this.anim)) //If this actor has an animation with Emotion1
        {
            string[] names = new string[] {"Emotion1", "Emotion2", "Emotion3"};
            anim.SetTrigger(names[UnityEngine.Random.Range(0, names.Length)]);
        }
        else
        {
            anim.SetTrigger("Emotion");
        }

        updateBubbleRot();
    }

    private void updateBubbleRot()
    {
        //Check if there Is a bubble attaced to the script, this so it won't give a error on the Final Lecture scene
        foreach (GameObject t in bubble)
        {
            //If they exist fix their rotation at the camera
            if (t != null)
            {
                    t.transform.LookAt(cameraswitchscreen.getActiveCamera().transform);
            }
        }
    }
}
