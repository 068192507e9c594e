using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using LanvoRa.TrafficCams.Backend.Models;
using LanvoRa.TrafficCams.Backend.Services.DataAccess;
using LanvoRa.TrafficCams.Helpers;

namespace LanvoRa.TrafficCams.Services.DataAccess
{
    /// <summary>
    /// Production, JSON-based data access service
    /// </summary>
    public sealed class ProductionDataAccessServiceJson : IDataAccessService
    {
        // Request name, major, minor, optional parameters
        private const string serviceAddressFormatString = "https://api.cameras.example/v1/{0}?version={1}.{2}{3}";

        private const string optionalLocationAndRadiusFormatString = "&location={0},{1}&radius={2}";

        // Phone ID
        private const string optionalPhoneIdFormatString = "&phoneId={0}";

        #region IDataAccessService Members

        /// <summary>
        /// Finds available authentications
        /// </summary>
        /// <param name="reply">Method to invoke upon completion</param>
        public void GetAuthentication(Action<AuthenticationInfo> reply)
        {
            Logger.Log("*** GetAuthentication");
            QueryServer<AuthenticationInfo>("authInformation", reply);
        }

        /// <summary>
        /// Checks whether a trial is active.
        /// </summary>
        /// <param name="phoneId">Phone ID</param>
        /// <param name="reply">Method to invoke upon completion</param>
        public void GetTrialInfo(string phoneId, Action<TrialInfo> reply)
        {
            Logger.Log("*** GetTrialInfo");

            // Request parameters
            string optionalParameters = string.Format(CultureInfo.InvariantCulture, optionalPhoneIdFormatString, phoneId);

            QueryServer<bool>("isTrialActive", optionalParameters, (isTrialActive, error) => reply(new TrialInfo { IsTrialActive = isTrialActive, Error = error }));
        }

        /// <summary>
        /// Finds cameras in a given geographical location
        /// </summary>
        /// <param name="location">Center location</param>
        /// <param name="radiusInMiles">Search radius, in miles</param>
        /// <param name="reply">Method to invoke upon completion</param>
        public void GetCameras(LatLong location, int radiusInMiles, Action<CamerasInfo> reply)
        {
            Logger.Log("*** GetCameras({0}, {1})", location, radiusInMiles);

            // Request parameters
            string optionalParameters = string.Format(CultureInfo.InvariantCulture, optionalLocationAndRadiusFormatString, location.Latitude, location.Longitude, radiusInMiles);

            QueryServer<List<Camera>>("cameras", optionalParameters, (cameras, error) => reply(new CamerasInfo { Cameras = cameras, Error = error }));
        }

        /// <summary>
        /// Finds a set of cameras by their IDs
        /// </summary>
        /// <param name="webIds">Web IDs</param>
        /// <param name="reply">Method to invoke upon completion</param>
        public void GetCamerasById(IEnumerable<string> webIds, Action<CamerasInfo> reply)
        {
            Logger.Log("*** GetCamerasById({0})", string.Join(", ", webIds.ToArray()));

            // Request parameters
            string optionalParameters = string.Format(CultureInfo.InvariantCulture, "&ids={0}", HttpUtility.UrlEncode(string.Join(",", webIds.ToArray())));

            QueryServer<List<Camera>>("camerasById", optionalParameters, (cameras, error) => reply(new CamerasInfo { Cameras = cameras, Error = error }));
        }

        /// <summary>
        /// Finds cities
        /// </summary>
        /// <param name="reply">Method to invoke upon completion</param>
        public void GetCities(Action<CitiesInfo> reply)
        {
            Logger.Log("*** GetCities");

            QueryServer<List<City>>("cities", null /* Request parameters*/, (cities, error) => reply(new CitiesInfo { Cities = cities, Error = error }));
        }

        /// <summary>
        /// Finds states
        /// </summary>
        /// <param name="reply">Method to invoke upon completion</param>
        public void GetStates(Action<StatesInfo> reply)
        {
            Logger.Log("*** GetStates");

            QueryServer<List<State>>("states", null /* Request parameters*/, (states, error) => reply(new StatesInfo { States = states, Error = error }));
        }

        #endregion

        /// <summary>
        /// Queries a server.
        /// </summary>
        /// <typeparam name="T">Type of result to expect</typeparam>
        /// <param name="requestName">Name of request</param>
        /// <param name="reply">Method to invoke upon completion</param>
        private void QueryServer<T>(string requestName, Action<T> reply)
            where T : IErrorInfo, new()
        {
            QueryServer<T>(requestName, null /* Optional parameters */, (result, exception) =>
            {
                if (result == null)
                {
                    result = new T();
                    result.Error = exception;
                }

                reply(result);
            });
        }

        /// <summary>
        /// Queries a server.
        /// </summary>
        /// <typeparam name="T">Type of result to expect</typeparam>
        /// <param name="requestName">Name of request</param>
        /// <param name="optionalParameters">Optional parameters</param>
        /// <param name="reply">Method to invoke upon completion</param>
        private void QueryServer<T>(string requestName, string optionalParameters, Action<T, Exception> reply)
        {
            Version version = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version;

            // Make request URI
            string requestString = string.Format(CultureInfo.InvariantCulture, serviceAddressFormatString, requestName, version.Major, version.Minor, optionalParameters);
#if !SILVERLIGHT
            // Off the phone, the setting TRAFFICCAMS_SERVER (such as "http://127.0.0.1:8080") takes the place of the server's scheme, host and port.
            string serverAddress = Environment.GetEnvironmentVariable("TRAFFICCAMS_SERVER");
            if (!string.IsNullOrEmpty(serverAddress))
                requestString = serverAddress.TrimEnd('/') + new Uri(requestString).PathAndQuery;
#endif
            Uri requestUri = new Uri(requestString, UriKind.Absolute);

            Logger.Log("+++ Data access request: " + requestUri);

            // Make request
            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += (sender, e) => ProcessResponse(e.Cancelled, e.Error, e.Error == null ? e.Result : null, reply);

            try
            {
                webClient.OpenReadAsync(requestUri, reply);
            }
            catch (Exception exception)
            {
                reply(default(T), exception);
            }
        }

        private void ProcessResponse<T>(bool cancelled, Exception error, Stream stream, Action<T, Exception> reply)
        {
            if (cancelled)
            {
                return;
            }

            // Check error
            if (error != null)
            {
                // Check for expired app
                WebException webException = error as WebException;
                if (webException != null)
                {
                    HttpWebResponse httpWebResponse = webException.Response as HttpWebResponse;
                    if (httpWebResponse != null)
                    {
                        if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized ||
                            httpWebResponse.StatusCode == HttpStatusCode.Forbidden)
                        {
                            error = new ApplicationExpiredException();
                        }
                    }
                }

                Logger.Log("+++ Data access response: {0}", error.Message);
                reply(default(T), error);
                return;
            }

            try
            {
                DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(T));
                T result = (T)dataContractJsonSerializer.ReadObject(stream);

                Logger.Log("+++ Data access response: {0}", result == null ? "null" : result.GetType().Name);

                reply(result, null);
            }
            catch (Exception exception)
            {
                Logger.Log("+++ Data access response: {0}", exception.Message);
                reply(default(T), exception);
            }
            finally
            {
                // Until it is closed, the response holds its connection.
                stream.Close();
            }
        }
    }
}
