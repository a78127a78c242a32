using UnityEngine;


public class Sfx : ScriptableObject {
    [SerializeField]
    AudioClip clip = null;

    public AudioClip Clip {
        get { return clip; }
    }
}
