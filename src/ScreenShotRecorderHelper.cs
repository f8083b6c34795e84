/*
 * Captures one PNG per object into an Images folder under the data path, activating each object
 * alone in turn and capturing at the end of that frame, after a half-second start delay.
 */
using System.IO;
using UnityEngine;

public class ScreenShotRecorderHelper : MonoBehaviour
{
    public GameObject[] objects;
    public TransparentBackgroundScreenshotRecorder capture;

    private int current = 0;

    private void Start()
    {
        string s = Application.dataPath + "/Images";
        if (!Directory.Exists(s))
        {
            Directory.CreateDirectory(s);
        }

        StartCoroutine(CoCapture());
    }

    System.Collections.IEnumerator CoCapture()
    {
        yield return new WaitForSeconds(0.5f);

        while (current < objects.Length)
        {
            for (int i = 0; i < objects.Length; ++i)
            {
                objects[i].SetActive(current == i);
            }

            yield return new WaitForEndOfFrame();

            // Files are named after the object, so objects sharing a name write to the same file.
            capture.CaptureImage(string.Format("{0}/Images/{1}.png", Application.dataPath, objects[current].name));

            current += 1;
        }
    }
}
