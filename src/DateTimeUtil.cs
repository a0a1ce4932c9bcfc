/*
 * Keeps a date at day precision, taken from the Date header of an HTTP response from a fixed
 * server, with the device's local date as the fallback. Inst lazily creates a persistent
 * GameObject that hosts the single component. Init and RefreshDateToday call GetDate, which starts
 * GetDateRoutine by name; that routine retries failed downloads, stores the date as a formatted
 * string in serverDate and reports it to a callback. ServerDate, NeedsRefresh and Synced read that
 * shared state, and turning AllowServerChecks off switches them to local-date behaviour. Static
 * helpers parse date strings and test inclusive ranges.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class DateTimeUtil : MonoBehaviour
{
    // Static singleton property
    private static DateTimeUtil inst;

    // Properties
    private int retryLimit = 3;
    /// <summary>
    /// Seconds of accumulated frame time each attempt waits for a response before it counts as
    /// failed.
    /// </summary>
    private int retrievalTimeout = 10;
    private string serverDate = string.Empty;
    /// <summary>
    /// Failed attempts so far; it is reset to 0 once retries run out.
    /// </summary>
    private int retryCount = 0;
    /// <summary>
    /// Seconds NeedsRefresh waits after the last refresh before asking for another.
    /// </summary>
    private float refreshTrigger = 600.0f;
    private float lastRefresh = 0.0f;
    private bool syncedToServer = false;

    // Constants
    private const string responseHeaderDateFormat = "ddd, dd MMM yyyy HH:mm:ss";
    private const string timeServerURL = "https://www.google.com";

    public DateTimeUtil()
    {
    }

    public bool AllowServerChecks { get; set; }

    // DateTime standards for retrieval
    public enum TimeStandard
    {
        UTCServer,
        Local
    }

    // Singleton property for easy access
    public static DateTimeUtil Inst
    {
        get
        {
            if (inst == null)
            {
                GameObject gameObject = new GameObject("DateTimeUtil");
                inst = gameObject.AddComponent<DateTimeUtil>();
                DontDestroyOnLoad(gameObject);
                
                // The auto-property defaults to false, and in this code only this creation path
                // turns server checks on.
                inst.AllowServerChecks = true;
                                
            }
            return inst;
        }
    }

    public DateTime ServerDate
    {
        get
        {
            if (AllowServerChecks)
			{
				// Parses the stored string as dd/MM/yyyy, the default return format; before any
				// fetch, serverDate is empty and the result is the 1901 fallback from
				// ConvertToDate.
				return ConvertToDate(serverDate, "dd/MM/yyyy");
			}
			else
            {	
                // Round-trips the local date through the same format, so both branches return a
                // DateTime at midnight.
                DateTime dateTime = System.DateTime.Now;
                return ConvertToDate(dateTime.Date.ToString("dd/MM/yyyy"), "dd/MM/yyyy");
            }
        }
    }

    public bool NeedsRefresh
    {
        get
        {
            if (!AllowServerChecks)
            {
                return false;
            }
            // Null or empty, needs refresh
            if (serverDate.Length <= 0)
            {
                return true;
            }
            // The getter also stamps lastRefresh, so it reports true at most once per interval:
            // with lastRefresh at 0, a read at 601 s returns true and a read at 602 s returns
            // false.
            if (Time.time - lastRefresh > refreshTrigger)
            {
                lastRefresh = Time.time;
                return true;
            }

            return false;
        }
    }

    public bool Synced
    {
        get
        {
            // Without server checks the local date is used, so it always counts as synced.
            if (!AllowServerChecks)
            {
                return true;
            }

            return syncedToServer;
        }
    }

    public void Init(Action<string, string> onInit = null)
    {
        // Does nothing once a date is stored, and works on the singleton rather than on this
        // component; if no singleton exists, onInit never fires.
        if (serverDate.Length <= 0)
        {
            if (inst != null)
            {
                inst.GetDate(TimeStandard.UTCServer, "dd/MM/yyyy", (string status, string date) =>
                {
                    if (status == "success")
                    {
                        Debug.LogWarning("DateTimeUtil.Init | Initialized with date: '" + ServerDate + "'");
                    }
                    else
                    {
                        Debug.LogWarning("DateTimeUtil.Init | Couldn't initialize properly. Falling back to system date: '" + ServerDate + "'");
                    }

                    if (onInit != null)
                    {
                        onInit(status, date);
                    }
                });
            }
        }
    }

    private void OnDestroy()
    {
        // Stopping by name works because GetDateRoutine is started by name; clearing inst lets the
        // next read of Inst create a new object.
        StopCoroutine("GetDateRoutine");
        inst = null;
    }

    public static string CleanDateTimeString(string dateTimeString)
    {
        // Removes "GMT" from HTTP Date header values, so they match responseHeaderDateFormat,
        // which has no zone part.
        string cleanString = dateTimeString.Replace("GMT", string.Empty).Trim();
        return cleanString;
    }

    public static bool IsDateWithinRange(string comparedDateString, string fromDateString, string toDateString, string dateFormat = "dd/MM/yyyy")
    {
        DateTime compareDate = ConvertToDate(comparedDateString, dateFormat);
        DateTime fromDate = ConvertToDate(fromDateString, dateFormat);
        DateTime toDate = ConvertToDate(toDateString, dateFormat);

        // Strings that fail to parse become the 1901 fallback and are still compared.
        return IsDateWithinRange(compareDate, fromDate, toDate);
    }

    public static bool IsDateWithinRange(DateTime compareDate, DateTime fromDate, DateTime toDate)
    {
        // e.g. from: 11/09/15 To: 16/09/15
        // compareDate: 12/09/15 - true (12 is greater than 11 and less than 16)
        // compareDate: 20/01/16 - false (20 is greater than 11 but greater than 16)
        // compareDate: 15/09/15 - true (15 is greater than 11 and less than 16)
        if (DateTime.Compare(compareDate, fromDate) >= 0 && DateTime.Compare(compareDate, toDate) <= 0)
        {
            return true;
        }

        return false;
    }

    public static DateTime ConvertToDate(string dateString, string inputFormat)
    {
        DateTime dateTime;
        // An exact parse with invariant culture, so day and month names must be English; the time
        // of day is dropped.
        if(DateTime.TryParseExact(CleanDateTimeString(dateString), inputFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTime))
		{
			return dateTime.Date;
		}
        else
        {
			Debug.LogWarning("DateTimeUtil.ConvertToDate | Couldn't parse '" + CleanDateTimeString(dateString) + "'. Check the inputFormat: '" + inputFormat + "'");
            // Fallback value returned for any input that fails to parse.
            return Convert.ToDateTime("1/1/1901").Date;
        }
    }

    public void GetDate(TimeStandard timeStandard = TimeStandard.UTCServer, string returnDateFormat = "dd/MM/yyyy", Action<string, string> onGetDateCallback = null)
    {
        // The server is used only for UTCServer with checks allowed; otherwise the callback runs
        // at once with status "success" and today's local date.
        if (timeStandard == TimeStandard.UTCServer && AllowServerChecks)
        {            
            object[] paramList = { timeStandard, returnDateFormat, onGetDateCallback };
            // Starting a coroutine by name passes a single argument, so the three parameters
            // travel in an object array that GetDateRoutine unpacks.
            StartCoroutine("GetDateRoutine", paramList);
        }
        else
        {
            if (onGetDateCallback != null)
            {
                onGetDateCallback("success", System.DateTime.Now.Date.ToString(returnDateFormat));
            }
        }
    }

    public void RefreshDateToday()
    {
        if (NeedsRefresh)
        {
            GetDate();
        }
    }

    private IEnumerator GetDateRoutine(object[] paramList)
    {
        TimeStandard timeStandard = (TimeStandard)paramList[0];
        string returnDateFormat = (string)paramList[1];
        Action<string, string> onGetDateCallback = (Action<string, string>)paramList[2];

        float timeOutTrigger = 0;
        string status = "success";
        string rawDateString = string.Empty;
        string convertDateFormat = responseHeaderDateFormat;

        WWW request = new WWW(timeServerURL);

        while (!request.isDone && timeOutTrigger < retrievalTimeout)
        {
            timeOutTrigger += Time.deltaTime;
            yield return null;
        }

        bool received = false;
        if (request.isDone)
        {
            if (request.error == null || request.error.Length <= 0)
            {
                // A response counts as received when it has no error, a body and at least one
                // header; the timestamp and the synced flag change only if a DATE header is
                // present.
                if (request.text != null && request.responseHeaders.Count > 0)
                {
                    if (request.responseHeaders.ContainsKey("DATE"))
                    {
                        lastRefresh = Time.time;
                        syncedToServer = true;
                        rawDateString = request.responseHeaders["DATE"];
                    }
                    received = true;
                }
            }
        }

        if (!received)
        {
            // Each retry restarts the whole request through GetDate, so with retryLimit 3 at most
            // four attempts run; the callback fires once, from the last attempt.
            if (retryCount < retryLimit)
            {
                retryCount++;
                GetDate(timeStandard, returnDateFormat, onGetDateCallback);
                yield break;
            }
            else
            {
                retryCount = 0;
                // The fallback formats the local date as dd/MM/yyyy and switches convertDateFormat
                // to match, so the parse below succeeds.
                convertDateFormat = "dd/MM/yyyy";
                rawDateString = System.DateTime.Now.Date.ToString(convertDateFormat);

                syncedToServer = false;
                // Carries the request error if there is one, else a message; Init logs a fallback
                // warning for any status other than "success".
                status = (request.error == null || request.error.Length <= 0) ? "DateTimeUtil.GetDateRoutine | Something went wrong downloading from '" + timeServerURL + "'" : request.error;
            }
        }
        // Parses with the format that matches the source, then stores the date re-formatted in
        // returnDateFormat.
        serverDate = ConvertToDate(rawDateString, convertDateFormat).ToString(returnDateFormat);

        if (onGetDateCallback != null)
        {
            onGetDateCallback(status, serverDate);
        }
    }
}
