using UnityEngine;


public static class SfxManager {
    public static void Play (Sfx sfx) {
        AudioSource.PlayClipAtPoint(sfx.Clip, Camera.main.transform.position);
    }
}
