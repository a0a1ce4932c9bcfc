/*
 * Builds a story URL and returns it under a key the caller chooses. The setters return the same
 * builder so calls can be chained. SetStoryId must run before GenerateUrl, and both SetKey and
 * SetStoryId must run before Build. GenerateUrl fills the server base URL from IServicesConfig
 * with the game name and story ID, then appends each added parameter as an escaped query pair.
 */
using System;
using System.Collections.Generic;



namespace NorneRel.Social.Facebook
{
    public class SocialStoryBuilder
    {
        private const string TAG = "SOCIAL";
        private string key;
        private string storyId;
        private IServicesConfig servicesConfig;
        /// <summary>
        /// AddParam uses Dictionary.Add, so adding the same key twice throws ArgumentException.
        /// </summary>
        private Dictionary<string, string> parameters = new Dictionary<string, string>();

        public SocialStoryBuilder(IServicesConfig servicesConfig)
        {
            this.servicesConfig = servicesConfig;
        }

        private string baseOGUrl
        {
            get { return servicesConfig.GetURL(ServicesConfigData.Server.Ogre) + "/games/{0}/stories/{1}"; }
        }

        public SocialStoryBuilder SetStoryId(string storyId)
        {
            this.storyId = storyId;
            return this;
        } 

        public SocialStoryBuilder SetKey(string key)
        {
            this.key = key;
            return this;
        }

        public SocialStoryBuilder AddParam(string key, string value)
        {
            parameters.Add(key, value);
            return this;
        }

        public string GenerateUrl()
        {
            if (string.IsNullOrEmpty(storyId))
            {
                throw new NullReferenceException("storyId cannot be null or empty, SetStoryId() might not be called");
            }

            var ogUrl = string.Format(baseOGUrl, servicesConfig.GetGameName(), storyId);
            var uriBuilder = new UriBuilder(ogUrl);
            var queryString = new List<string>();

            foreach (var queryPair in parameters)
            {
                // Keys and values are escaped before joining, so an '&' or '=' inside a value
                // stays part of that value.
                queryString.Add(Uri.EscapeDataString(queryPair.Key) + "=" + Uri.EscapeDataString(queryPair.Value ?? string.Empty));
            }

            // Example: parameters {title: "a b", n: "1"} give the query title=a%20b&n=1, in the
            // dictionary's enumeration order; with no parameters the query is empty.
            uriBuilder.Query = String.Join("&", queryString.ToArray());
            return uriBuilder.Uri.AbsoluteUri;
        }

        public Dictionary<string, string> Build()
        {
            // The key is checked first, so a missing key throws even when storyId is also missing.
            if (string.IsNullOrEmpty(key))
            {
                throw new NullReferenceException("key cannot be null or empty, SetKey() might not be called");
            }

            var url = GenerateUrl();

            var dictionary = new Dictionary<string, string>();
            dictionary.Add(key, url);
            return dictionary;
        }
    } 
}
