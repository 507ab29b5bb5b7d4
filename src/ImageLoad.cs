using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Loads a launcher entry's icon onto the Image beside it: fetchImage sends the request, Update puts the
// picture on once the request is done and then disposes of the request.
public class ImageLoad : MonoBehaviour
{
    public bool complete = false;
    UnityWebRequest image_request;

    public IEnumerator fetchImage(string url, string userAgent)
    {
        image_request = UnityWebRequest.Get(url);
        image_request.SetRequestHeader("User-Agent", userAgent);
        yield return image_request.SendWebRequest();
    }

    public void Update()
    {
        if (complete || image_request == null || !image_request.isDone)
        {
            return;
        }
        if (string.IsNullOrEmpty(image_request.error))
        {
            Texture2D texture = new Texture2D(2, 2);
            if (texture.LoadImage(image_request.downloadHandler.data))
            {
                GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
        image_request.Dispose();
        complete = true;
    }
}
