/*
 * Vibrates the device and starts a particle effect with its sound when the accelerometer's Y
 * reading rises by more than 1 between frames.
 */
using UnityEngine;

public class VibrateFunc : MonoBehaviour {

    public ParticleSystem ps;
    public AudioSource psAudio;

    private float new_y;
    private float d_y;//加速度差值计算
    private float old_y;

    private float max_y;
    private float min_y;

	// Update is called once per frame
	void Update () {

        new_y = Input.acceleration.y;
        d_y = new_y - old_y;
        old_y = new_y;

        if (d_y > 1f )
        {
            if (base.IsInvoking("StopPS"))
            {
                base.CancelInvoke("StopPS");
            }
            
            
            Handheld.Vibrate ();

            if (!ps.isPlaying)
            {
                ps.Play();
                psAudio.Play();
            }
        }
        else
        {
            // Every quiet frame schedules StopPS two seconds out; the next jump cancels all of
            // them, and StopPS halts only the particles.
            base.Invoke("StopPS", 2);
        }
        
    }



    void StopPS()
    {
        ps.Stop();
    }
}
