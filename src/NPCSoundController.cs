/*
 * Plays an opponent car's take-off, rev and crash sounds through three AudioSources that it adds
 * to its own object in Awake. It needs a scene object named _manager carrying Manager, whose
 * crashed flag mutes the crash sound.
 */
using UnityEngine;

public class NPCSoundController : MonoBehaviour {
	
	private Manager GameBrain;
	private VehicleEngineOpponent car;
	private bool fadeOutCalled = false;
	
	public AudioClip takeOffSound;
	private AudioSource takeOffaudio;
	
	public AudioClip revSound;
	private AudioSource revAudio;
	
	public AudioClip crashSound;
	private AudioSource crashAudio;
	
	void Awake() {
		GameBrain = GameObject.Find("_manager").GetComponent<Manager>();
		car 	  = GetComponent<VehicleEngineOpponent>();
		
		takeOffaudio = gameObject.AddComponent<AudioSource>();
		takeOffaudio.loop = false;
		takeOffaudio.playOnAwake = false;
		takeOffaudio.clip = takeOffSound;
		takeOffaudio.volume = 0.4f;
        takeOffaudio.pitch = 0.8f;
		
		revAudio = gameObject.AddComponent<AudioSource>();
		revAudio.loop = false;
		revAudio.playOnAwake = false;
		revAudio.clip = revSound;
		revAudio.volume = 1;
		
		crashAudio = gameObject.AddComponent<AudioSource>();
		crashAudio.loop = false;
		crashAudio.playOnAwake = false;
		crashAudio.clip = crashSound;
		crashAudio.volume = 1;
		crashAudio.minDistance = 50;
	}
	
	/// <summary>
	/// Take-off uses Play and Stop on its own source so it can be cut off; rev and crash use
	/// PlayOneShot, which lets repeated calls overlap.
	/// </summary>
	public void takeOff(bool state) {
		if (state) {
			takeOffaudio.Play();
			
		} else {
			takeOffaudio.Stop();
		}
	}
	
	public void rev() {
		revAudio.PlayOneShot(revSound);
	}
	
	public void crash() {
		if (!GameBrain.crashed) {
			crashAudio.PlayOneShot(crashSound);
		}
	}
}
