/*
 * Downloads a weather icon and shows it on a UI Image. updateIcon is a coroutine that a
 * MonoBehaviour must run with StartCoroutine: it appends the icon code and .png to url, waits for
 * the request, then turns the texture into a sprite.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.Weather
{ 
    public class WeatherImage : MonoBehaviour
    {
        private Texture myTexture;

        public Image img;

        public string url = "http://openweathermap.org/img/w/";

		public IEnumerator updateIcon(string icon)
        {
            string url = this.url + icon + ".png";

            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
            {
                yield return www.SendWebRequest();

                // On failure only the error is logged, and img keeps its previous sprite.
                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    myTexture = DownloadHandlerTexture.GetContent(www);

                    img.sprite = Sprite.Create(myTexture as Texture2D, new Rect(0f, 0f, 50, 50), new Vector2(5, 5), 100f);
                }
            }

		}
    }
}
