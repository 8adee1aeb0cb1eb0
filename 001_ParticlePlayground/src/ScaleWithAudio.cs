/*
 * Makes this object react to audio. Every frame it sums the absolute output samples of audioS into
 * a volume. That volume can grow the start scale on all axes or ease the Z rotation between 5 and
 * 25 degrees. check and BandVol read spectrum data instead: one moves a row of objects by band
 * peaks, the other averages a frequency range.
 */
using UnityEngine;

public class ScaleWithAudio : MonoBehaviour
{

    public AudioSource audioS;
    public bool scale = false;
    public bool rotate = false;
    Vector3 startScale;
    Vector3 targetScale;
    Vector3 startRotate;
    public int detail = 128;

    // Use this for initialization
    void Start()
    {
        startScale = transform.localScale;
        startRotate = transform.localRotation.eulerAngles;
        randomAmplitude = Random.Range(1.0f, 3.0f);
    }

    float[] freqData;
    float fMax;

    public AudioSource aSource;

    public float[] band;
    public GameObject[] g;
    void check()
    {
        aSource.GetSpectrumData(freqData, 0, FFTWindow.Rectangular);
        int i = 0;
        int j = 2;
        for (int f = 0; f < freqData.Length; f++)
        {
            float data = freqData[f];
            float frequency = band[i];
            if (data > frequency)
            {
                band[i] = data;
            }
            else
            {
                band[i] = band[i];
            }


            // Band edges fall where f passes j - 3, with j doubling from 2: at f = 0, 2, 6, 14, 30
            // and so on, each band about twice as wide as the last. The object of the newly
            // entered band gets Y equal to that band's value times 32, and then the value is
            // cleared.
            if (f > (j - 3))
            {
                i = i + 1;
                j = j * 2;
                
                Vector3 v = new Vector3(g[i].transform.position.x, band[i] * 32f, g[i].transform.position.z);
                if (i == 10)
                {
                    transform.localRotation = Quaternion.Euler(0f, 0f, band[i] * 1000f + 5);
                }
                g[i].transform.position = v;
                band[i] = 0;
            }

        }
    }

    float BandVol(float fLow, float fHigh)
    {
        fLow = Mathf.Clamp(fLow, 20, fMax);
        fHigh = Mathf.Clamp(fHigh, fLow, fMax);

        // tell unity to sample the audio on the channels .
        audioS.GetSpectrumData(freqData, 0, FFTWindow.BlackmanHarris);

        // how fMax is split into "nSamples"
        // make it an int cause we can't use floats for array indices.
        int n1 = (int)Mathf.Floor(fLow * nSamples / fMax);
        int n2 = (int)Mathf.Floor(fHigh * nSamples / fMax);
        // If fMax were 22050 with 1024 samples, 200 to 400 Hz would give bins 9 to 18, averaged
        // over 10 entries.
        float sum = 0;
        // average the volumes of frequencies fLow to fHigh
        for (int i = n1; i <= n2; i++)
        {
            sum += freqData[i];
        }
        return sum / ((n2 - n1) + 1);
    }

    public float[] spectrum;
    public int numOfSamples = 1024;
    private int nSamples = 1024;

    public float minValue = 1f, amplitude = 0.001f;

    float randomAmplitude = 1.0f;
    // Update is called once per frame
    void Update()
    {
        float[] spectrum = new float[detail];
        audioS.GetOutputData(spectrum, 0); // fill array with samples

        float volume = 0f;

        // go through each sample
        for (int i = 0; i < spectrum.Length; i++)
        {
            volume += System.Math.Abs(spectrum[i]); // sum up the total volume
        }

        if (scale)
        {
            // With amplitude 0.001, a summed volume of 50 adds 0.05 to each axis of the start
            // scale.
            transform.localScale = new Vector3(volume * amplitude + startScale.x, volume * amplitude + startScale.y, volume * amplitude + startScale.z);
        }

        if (rotate)
        {
            // Between 6 and 14 the rotation is left as it is; at 60 frames a second each Lerp
            // covers about a third of the remaining angle per frame.
            if (volume * amplitude > 14)
            {
                transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(0, 0, 25), Time.deltaTime * 20f);
            }
            if (volume * amplitude < 6)
            {
                transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(0, 0, 5), Time.deltaTime * 20f);
            }
        }
    }
}
