/*
 * Per-vehicle audio. Awake adds one AudioSource per effect to this object and caches the engine,
 * whose throttle is read, and the manager, whose crash flag is read. Update keeps the take-off
 * sound at full volume while throttle is applied, and starts one fade-out coroutine when throttle
 * drops to zero. A crash mutes the take-off sound. The public methods each play one effect when
 * called from elsewhere.
 */
using System.Collections;

using UnityEngine;

public class SoundController : MonoBehaviour
{
    public GameObject Game_Brain;
    private Manager GameBrain;
    private VehicleEnginePlayer car;
    /// <summary>
    /// Makes sure only one fadeOut coroutine starts per throttle release; it resets when throttle
    /// returns.
    /// </summary>
    bool fadeOutCalled = false;

    public AudioClip takeOffSound;
    private AudioSource takeOffaudio;

    public AudioClip revSound;
    private AudioSource revAudio;

    public AudioClip crashSound;
    private AudioSource crashAudio;

    public AudioClip smallCrashSound;
    private AudioSource smallCrashAudio;

    public AudioClip burnoutSound;
    private AudioSource burnoutAudio;

    public AudioClip winFinalCheer;
    private AudioSource winFinalCheerAudio;

    /// <summary>
    /// The sources copy the clip fields during Awake, so the clips must already be set, for example
    /// in the Inspector.
    /// </summary>
    void Awake()
    {
        GameBrain = GameObject.Find("_manager").GetComponent <Manager>();
        car = GetComponent <VehicleEnginePlayer>();

        // Burnout
        burnoutAudio           = this.gameObject.AddComponent < AudioSource > ();
        burnoutAudio.loop      = false;
        burnoutAudio.playOnAwake = false;
        burnoutAudio.clip      = crashSound;
        burnoutAudio.volume    = 1.0f;
        burnoutAudio.minDistance = 30f; // the distance a sound stops falling off
        // rev
        revAudio            = this.gameObject.AddComponent < AudioSource > ();
        revAudio.loop       = false;
        revAudio.playOnAwake = false;
        revAudio.clip       = revSound;
        revAudio.volume     = 1.0f;
        // take off
        takeOffaudio        = this.gameObject.AddComponent < AudioSource > ();
        takeOffaudio.loop   = false;
        takeOffaudio.playOnAwake = false;
        takeOffaudio.clip   = takeOffSound;
        takeOffaudio.volume = 1.0f;
        // crash
        crashAudio          = this.gameObject.AddComponent < AudioSource > ();
        crashAudio.loop     = false;
        crashAudio.playOnAwake = false;
        crashAudio.clip     = crashSound;
        crashAudio.volume   = 1.0f;
        crashAudio.minDistance = 30f; // the distance a sound stops falling off
        // Small crash
        smallCrashAudio          = this.gameObject.AddComponent < AudioSource > ();
        smallCrashAudio.loop     = false;
        smallCrashAudio.playOnAwake = false;
        smallCrashAudio.clip     = crashSound;
        smallCrashAudio.volume   = 1.0f;
        smallCrashAudio.minDistance = 30f; // the distance a sound stops falling off

        // Win Final Cheering
        winFinalCheerAudio          = this.gameObject.AddComponent < AudioSource > ();
        winFinalCheerAudio.loop     = false;
        winFinalCheerAudio.playOnAwake = false;
        winFinalCheerAudio.clip     = winFinalCheer;
        winFinalCheerAudio.volume   = 1.0f;
    }
    void Update()
    {	
        if (car.throttle > 0.0f)
        { 
            takeOffaudio.volume = 1.0f;
            fadeOutCalled = false;
        }
        else if (fadeOutCalled == false)
        {
            StartCoroutine(fadeOut());
            fadeOutCalled = true;
        }

        // This runs after the throttle check, so a crash mutes the take-off sound in the same
        // frame and blocks a new fade from starting.
        if (GameBrain.crashed == true)
        {
            takeOffaudio.volume = 0.0f;
            fadeOutCalled = true;
        }
    }

    public void takeOff()
    {
        // Burnout is silenced before take-off plays; burnout() sets its volume back to 1.
        burnoutAudio.volume = 0.0f;
        takeOffaudio.Play();
    }
    public void stopTakeOffSound()
    {
        takeOffaudio.Stop();
    }

    // fade the take off sound over 1.0sec while no throttle is applied
    public IEnumerator fadeOut()
    {
        float timer = 0f;
        // The loop ends after one second, when throttle returns, or on a crash. Volume is lerped
        // by elapsed seconds, so after 0.25 s it is 0.75. Leaving early keeps whatever volume was
        // reached.
        while (timer < 1.0f && car.throttle == 0.0f)
        {
            if (GameBrain.crashed == true)
            {
                break;
            }
            takeOffaudio.volume = Mathf.Lerp(1.0f, 0.0f, timer);
            timer += Time.deltaTime;
            yield return null;
        }
    }

    public void rev()
    {
        revAudio.PlayOneShot(revSound);
    }

    /// <summary>
    /// This loops the source's own clip, while rev() plays a one-shot; jetRevStop clears the loop
    /// and stops it.
    /// </summary>
    public void jetRevPlay()
    {
        revAudio.loop = true;
        revAudio.Play();
    }
    public void jetRevStop()
    {
        revAudio.loop = false;
        revAudio.Stop();
    }

    public void winFinal()
    {
        winFinalCheerAudio.PlayOneShot(winFinalCheer);
    }

    public void crash()
    {
        crashAudio.PlayOneShot(crashSound);
    }
    public void smallCrash()
    {
        smallCrashAudio.PlayOneShot(smallCrashSound);
    }
    public void burnout()
    {
        burnoutAudio.volume = 1.0f;
        burnoutAudio.PlayOneShot(burnoutSound);
    }
}
