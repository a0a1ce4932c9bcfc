/*
 * Holds the fixed table of service addresses, keyed by a server tag and an environment.
 * GenerateDefaultEndpoints builds a new list of Endpoint records on each call, one per server and
 * environment pair, through the private CreateEndpoint helper. Endpoint equality ignores the
 * address, so two records for the same server and environment count as equal.
 */
using System;
using System.Collections.Generic;

namespace NorneRel
{
    public class ServicesConfigData
    {
        // List of known server identifiers - used to have a human-friendly tag applied to URLs
        public enum Server
        {
            Datacubes,
            Passport,
            Tiptop,
            Artifact,
            Ogre
        }

        // List of known Environments
        public enum Environment
        {
            Staging,
            Production
        }

        /// <summary>
        /// Serializable record of one address. The two enum fields identify the record, and the
        /// address is its payload.
        /// </summary>
        [Serializable]
        public class Endpoint
        {
            public ServicesConfigData.Server server;

            public ServicesConfigData.Environment environment;

            public string address;


            public Endpoint(ServicesConfigData.Server server, ServicesConfigData.Environment environment, string address)
            {
                this.server = server;
                this.environment = environment;
                this.address = address;
            }


            /// <summary>
            /// Matches on server and environment only. For example, Passport/Staging with two
            /// different addresses compares equal. Any non-Endpoint or null argument gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                var another = obj as Endpoint;

                if (another == null)
                {
                    return false;
                }

                return this.server == another.server && this.environment == another.environment;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        public ServicesConfigData()
        {

        }

        /// <summary>
        /// Returns eight entries, a Staging and a Production entry each for Datacubes, Passport,
        /// Tiptop and Artifact. Ogre has no entry. The Tiptop and Artifact addresses keep a literal
        /// "&lt;gamename&gt;" path segment that this class never replaces.
        /// </summary>
        public static List<Endpoint> GenerateDefaultEndpoints()
        {

            return new List<Endpoint>
        {
            CreateEndpoint(Server.Datacubes, Environment.Staging, "https://datacubes-test.services.example"),
            CreateEndpoint(Server.Datacubes, Environment.Production ,"https://datacubes-prod.services.example"),
            CreateEndpoint(Server.Passport, Environment.Staging, "https://passport-test.services.example"),
            CreateEndpoint(Server.Passport, Environment.Production, "https://passport-prod.services.example"),
            CreateEndpoint(Server.Tiptop, Environment.Staging, "https://tiptop-test.services.example/games/<gamename>"),
            CreateEndpoint(Server.Tiptop, Environment.Production, "https://tiptop-prod.services.example/games/<gamename>"),
            CreateEndpoint(Server.Artifact, Environment.Staging, "https://artifact-test.services.example/games/<gamename>"),
            CreateEndpoint(Server.Artifact, Environment.Production, "https://artifact-prod.services.example/games/<gamename>") };

        }

        private static Endpoint CreateEndpoint(Server id, Environment type, string url)
        {
            return new Endpoint(id, type, url);
        }

    }
}
