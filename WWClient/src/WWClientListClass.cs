/*
 * Keeps a keyed registry of WWComClass clients in which several keys can share one connection to
 * the same service endpoint. Add rejects a key that is already present. It then reuses an existing
 * client whose endpoint string matches exactly, or else builds and opens a new one. Get and Remove
 * look clients up by key and return null or false when the key is absent.
 */
using System;
using System.Collections.Generic;

namespace WWClient
{
    public class WWClientListClass
    {
        Dictionary<string, WWComClass> ClientList;

        public WWClientListClass()
        {
            ClientList = new Dictionary<string, WWComClass>();
        }

        /// <summary>
        /// Returns false with ErrorMessage set when the key is already present or a new client
        /// cannot reach the Opened state. A reused client is not reopened here, because the
        /// WWComClass service methods reopen the channel themselves before each request.
        /// </summary>
        public bool Add (string Jnl, string ServiceEndpoint, ref string ErrorMessage)
        {
            ErrorMessage = "";

            // SEARCH INTO ALREADY  EXIST CLIENT
            if (this.ClientList.ContainsKey(Jnl))
            {
                ErrorMessage = Jnl + " is already exist";
                return false;
            }

            WWComClass TargetClient = null;
            foreach (KeyValuePair<string, WWComClass> WWClient in ClientList)
            {
                // Compares the endpoint an existing client was made for with ServiceEndpoint. If
                // several clients match, the last one found is reused.
                if (WWClient.Value.ServiceEndpoint == ServiceEndpoint)
                {
                    TargetClient = WWClient.Value;
                }
            }

            //IF Client not exist, create it
            if (TargetClient == null)
            {
                TargetClient = new WWComClass(ServiceEndpoint);
                if (!TargetClient.OpenClient())
                {
                    ErrorMessage =Jnl + " is already exist";
                    return false;

                }
            }

            // ADD TO LIST
            ClientList.Add(Jnl, TargetClient);
            return true;
        }

        /// <summary>
        /// Only the key is dropped: the client is not closed, and other keys that share the same
        /// instance keep using it.
        /// </summary>
        public bool Remove(string Jnl)
        {
            if (ClientList.ContainsKey(Jnl))
            {
                return (ClientList.Remove(Jnl));   
            }
            else
            {
                return false;
            }
        }

        public WWComClass Get(string Jnl)
        {
            if (ClientList.ContainsKey(Jnl))
            {
                return ClientList[Jnl];
            }

            return null;
        }
    }
}
