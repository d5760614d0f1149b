/*
 * Serializable data shown in the Unity inspector. carBaseClass holds a player car's identity,
 * price, upgrade pricing, pip limits and tuning, plus hidden runtime state. opponentBaseClass
 * holds an opponent's identity, reaction and engine ranges, plus hidden race statistics. Wheel
 * pairs a WheelCollider with its graphics and keeps its spawn pose and skid tracking.
 */
using UnityEngine;

[System.Serializable]
public class carBaseClass{
	public string name;
	public int prefabID;
	public int liveryID;
	public int windowLiveryID;
	public int helmetID;

    public VehicleEnginePlayer.meshType mesh;
    public Material shader;
    public Material glassShader;

	public int price;
	
	public float upgradePriceBase;
	public float upgradePriceIncrease;
	public float upgradePriceDelta = 1;

	/// <summary>
	/// Each upgrade track defaults to at most 17 pips; the minimums default to 0.
	/// </summary>
	public int maxPipsEngine = 17;
	public int maxPipsSupercharger = 17;
	public int maxPipsTire = 17;
	
	
	public int minPipsEngine;
	public int minPipsSupercharger;
	public int minPipsTire;
	
		
	public float tireUpgradeFriction = 2.5f;
	
	public float tireUpgrKickRedctnPercent = 2f;	
	
	public float blueprintingPowerBonus = 0.1f;
	public float engineUpgradePower;
	public float superchargerUpgradePower;
	public float baseEnginePower = 2.8f;
	
    /// <summary>
    /// Fields marked HideInInspector are still serialized but cannot be edited in the editor.
    /// </summary>
    [HideInInspector]
	public bool blueprintPurchased;
    [HideInInspector]
	public bool purchased;
	
    [HideInInspector]
	public int engineLevel;
    [HideInInspector]
	public int superchargerLevel;
    [HideInInspector]
	public int tireLevel;

    [HideInInspector]
    public GameObject carbody;

	public float baseDialInTime = 13f;

    [HideInInspector]
    public GameObject spawn;
    [HideInInspector]
    public VehicleEnginePlayer controller;
    [HideInInspector]
    public SoundController soundContrllr;

	/// <summary>
	/// Starts equal to the default base dial-in time of 13.
	/// </summary>
	[HideInInspector]
	public float userDialInTime = 13f;
}

[System.Serializable]
public class opponentBaseClass{

	public string name;
	public int prefabID;
    public int liveryID;
	public int helmetID;
    public VehicleEnginePlayer.meshType mesh;
    public Material shader;

	public float reaction_min;
	public float reaction_max;

    /// <summary>
    /// The per-race and best times and speeds start at zero.
    /// </summary>
    [HideInInspector]
	public float ET;
    [HideInInspector]
    public float bestET;
    [HideInInspector]
	public float RT;
    [HideInInspector]
    public float bestRT;
    [HideInInspector]
	public float TT;
    [HideInInspector]
    public float bestTT;
    [HideInInspector]
	public float speed;
    [HideInInspector]
    public float bestSpeed;

    [HideInInspector]
	public int raceCount;
    [HideInInspector]
    public int wins;
    [HideInInspector]
    public int finalsParticipated;
    [HideInInspector]
    public int finalsWon;

    [HideInInspector]
    public GameObject carbody;
    public GameObject spawn;

    [HideInInspector]
    public VehicleEngineOpponent controller;
    [HideInInspector]
    public SoundController soundContrllr;


	/// <summary>
	/// Both bounds default to 0.18, so the range is a single value unless edited.
	/// </summary>
	public float engine_min = 0.18f;
	public float engine_max = 0.18f;
}

[System.Serializable]
public class Wheel{
	public WheelCollider collider;
    public Transform wheelGraphic;
    public Transform tireGraphic;
    public bool driveWheel;
    public bool steerWheel;

    public Transform deformHandle;

    [HideInInspector]
    public Vector3 spawn_pos;

    [HideInInspector]
    public Quaternion spawn_rot;

    [HideInInspector]
    public Vector3 spawn_scale;

	public int lastSkidmark = -1;
	public Vector3 lastEmitPosition = Vector3.zero;
	public float lastEmitTime = 1f;
    public Vector3 wheelVelo = Vector3.zero;
    public Vector3 groundSpeed = Vector3.zero;
}
