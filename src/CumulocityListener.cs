/*
 * Runs a Bayeux-style long-polling exchange with an IoT platform's notification endpoint and hands
 * reported room counts to the scene. StepZero sends the handshake, StepOne reads the clientId and
 * subscribes, StepTwo sends a connect poll, and StepThree sends StepTwo's poll again, so polling
 * goes on indefinitely. Each step posts through SendRequest and stores the next step in callback.
 * GiveItSomeTime waits on the shared request field, trims the reply and calls that callback on
 * HTTP 200.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;

public class CumulocityListener : MonoBehaviour {

    public string url = "https://iot-platform.example/cep/notifications";
    protected UnityWebRequest request;
    protected string auth;
    protected Action<string> callback;

    // Use this for initialization
    void Start () {
        // Start turns off per-frame updates, builds the Authorization header ("Basic " followed by
        // the base64 of the user:password bytes in ISO-8859-1) and starts the exchange.
        enabled = false;
        this.auth = "YOUR_USERNAME:YOUR_PASSWORD";
        this.auth = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(this.auth));
        this.auth = "Basic " + this.auth;
        StepZero();
    }

    #region "Messages"
    /// <summary>
    /// Filled from the handshake reply in StepOne and copied into every subscribe and connect
    /// message.
    /// </summary>
    protected string clientId;

    protected class InitialData
    {
        public string id = "1";
        public string[] supportedConnectionTypes = { "long-polling" };
        public string channel = "/meta/handshake";
        public string version = "1.0";
    }

    protected class ResponseData
    {
        public object[] responses = new object[] { };
    }
    protected class InitialResponseData
    {
        public string id;
        public string[] supportedConnectionTypes;
        public string channel;
        public string version;
        public string clientId;
        public string minimumVersion;
        public bool successful;

    }
    protected class SubscribeData
    {
        public string id = "2";
        public string channel = "/meta/subscribe";
        public string clientId = string.Empty;
        public string subscription = "/Liikumine/*";
    }

    protected class LongPollData
    {
        public string id = "3";
        public string connectionType = "long-polling";
        public string channel = "/meta/connect";
        public string clientId = string.Empty;
    }
    #endregion
    #region "Interaction"
    /* Steps of communcication:
1. Send handshake
2. Send Subscribe notification along with clientID
3. Start sending long pollings*/

    /// <summary>
    /// Starts everything.
    /// </summary>
    protected void StepZero()
    {
        SendRequest(url, new InitialData());

        // Assigning after the send still works, because the coroutine reaches the callback only
        // after the request has finished, and that is after this line runs.
        callback = StepOne;
    }
    /// <summary>
    /// Sends subscribe data
    /// </summary>
    /// <param name="data"></param>
    protected void StepOne(string data)
    {
        InitialResponseData obj = JsonUtility.FromJson<InitialResponseData>(data);
        clientId = obj.clientId;

        SubscribeData subscriptionData = new SubscribeData();
        subscriptionData.clientId = clientId;
        SendRequest(url, subscriptionData);
        callback = StepTwo;
    }
    /// <summary>
    /// Starts first long-polling
    /// </summary>
    /// <param name="data"></param>
    protected void StepTwo(string data)
    {
        LongPollData longData = new LongPollData();
        longData.clientId = clientId;
        SendRequest(url, longData);

        callback = StepThree;
    }
    /// <summary>
    /// Does nothing in essence, sends a simple request.
    /// </summary>
    /// <param name="data"></param>
    protected void StepThree(string data)
    {

        // Each finished poll sends the next one right away, so one connect request is always
        // outstanding. GiveItSomeTime has already forwarded the reply body, so it is not used
        // here.
        StepTwo(string.Empty); // Call same method again
    }

    #endregion
    #region "Sending"

    /// <summary>
    /// Utility for sending data to Cumulocity.
    /// </summary>
    /// <param name="url"></param>
    /// <param name="dataObject"></param>
    protected void SendRequest(string url, object dataObject)
    {
        // JsonUtility serialises the public fields of these nested classes. Replacing the upload
        // handler sends the JSON as raw UTF-8 instead of form-encoding it.
        string dataJSON = JsonUtility.ToJson(dataObject);
        this.request?.Dispose();
        this.request = UnityWebRequest.Post(url, string.Empty);
        this.request.uploadHandler = new UploadHandlerRaw(GetBytes(dataJSON));
        request.uploadHandler.contentType = "application/json";
        this.request.SetRequestHeader("Content-Type", "application/json");
        this.request.SetRequestHeader("Accept", "application/json");
        this.request.SetRequestHeader("Authorization", auth);

        this.request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
            UnityEngine.Debug.Log(request.error);
        }
        else
        {
            StartCoroutine("GiveItSomeTime");
        }

    }
    // Encodes the request body as UTF-8
    protected static byte[] GetBytes(string str)
    {
        return Encoding.UTF8.GetBytes(str);
    }
    #endregion
    #region "Receiving"
    /// <summary>
    /// Waits for the request to finish, reads returned information.
    /// It also moves on to the next step once it finished.
    /// </summary>
    /// <returns></returns>

    IEnumerator GiveItSomeTime()
    {
        // Checks every 0.3 seconds of scaled game time, so a higher Time.timeScale shortens the
        // real wait between checks.
        while (!this.request.isDone)
        {

            yield return new WaitForSeconds(0.3f);
        }

        if (this.request.responseCode == 401)
        {
            UnityEngine.Debug.Log("Not authorized");
        }

        string data = this.request.downloadHandler.text;


        try { 
        // Removes the outer array brackets, e.g. [{"clientId":"x"}] becomes {"clientId":"x"}, so
        // JsonUtility can read a single object. An empty body makes Remove throw, which lands in
        // the catch.
        data = data.Remove(0, 1);
        data = data.Remove(data.Length - 1, 1);

            // Handshake replies contain supportedConnectionTypes and subscribe replies contain
            // subscription, so only connect replies are passed to ReturnCumulocity.
            if (!data.Contains("supportedConnectionTypes") && !data.Contains("subscription"))
            {
                ReturnCumulocity(data);
            }
        } catch (Exception e)
        {
            // Any exception from the trimming or from ReturnCumulocity, such as a non-numeric
            // count or no object tagged Event, restarts the sequence from the handshake.
            Debug.LogWarning(e.Message);
            // we weren't subscribed correctly
            StepZero();
            // take us back to the beginning
        }

        // A reply other than 200, including 401, ends the chain here unless the catch above has
        // already restarted it.
        if (this.request.responseCode == 200 && callback != null)
        {
            callback(data); // Go to next step. StepZero -> StepOne, StepOne -> StepTwo and etc.
        }

    }
    #endregion
    #region "Response"
    public void ReturnCumulocity(string data)
    {
        // Keeps the text before the first },{ separator, gives it back the closing brace that the
        // separator took, then reads the result as PostManData. A reply that starts with no
        // notification, only the connect reply of a long poll that timed out, hands nothing on.
        var datasets = data.Split(new[] { "},{" }, StringSplitOptions.None);

        string firstDataset = datasets.Length > 1 ? datasets[0] + "}" : datasets[0];
        PostManData dataset = JsonUtility.FromJson<PostManData>(firstDataset);
        if (dataset.channel.StartsWith("/meta/"))
        {
            return;
        }

        string room = dataset.data.room;
        // Int32.Parse throws on an empty or non-numeric count; the exception goes to the catch in
        // GiveItSomeTime.
        int count = Int32.Parse(dataset.data.count);

        // send it to event script
        SpawnBasedOnData script = GameObject.FindGameObjectWithTag("Event").GetComponent<SpawnBasedOnData>();
        // Needs a GameObject tagged Event with a SpawnBasedOnData component; it receives the room
        // and the parsed count.
        script.SetCumulocityData(room, count);
    }
    #endregion
}
