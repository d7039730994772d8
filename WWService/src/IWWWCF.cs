/*
 * Defines the WCF contract, in the WWService namespace, that clients call to start, poll and
 * cancel transactions on terminals and to manage the ports listened for terminals. Most operations
 * return text built by Serializing.SerializeObject in the implementation, so callers parse strings
 * rather than receive typed objects. The DEBUG region exposes raw transaction and port state.
 */
using System.ServiceModel;

using WWTransac;

namespace WWService
{
    [ServiceContract(Namespace="WWService")]
    public interface IWWWCF
    {
        /// <summary>
        /// Returns the entry assembly's version as text.
        /// </summary>
        [OperationContract]
        string ServiceVersion();

        /// <summary>
        /// Ask the call of a new transac
        /// </summary>
        /// <returns>ID of action call</returns>
        [OperationContract]
        string NewTransac(double pValue, string pTerminal, string TicketText);

        /// <summary>
        /// Get status of a transac
        /// </summary>
        /// <param name="pID">Id of the Transaction</param>
        [OperationContract]
        string GetTransacStatus(string pID);

        /// <summary>
        /// Returns the serialized result of the terminal's last transaction, or a string starting
        /// with "Error : " when the terminal is unknown or reading fails.
        /// </summary>
        [OperationContract]
        string GetLastTransaction(string pTerminal);

        /// <summary>
        /// Remove a Transaction
        /// </summary>
        /// <returns>True if the transac is removed otherwise an error message</returns>
        [OperationContract]
        string RemoveTransac(string pID);


        /// <summary>
        /// Returns one serialized terminal-info string per listened port, connected or not.
        /// </summary>
        [OperationContract]
        string[] GetAllTerminalInfo();

        #region Configuration
        /// <summary>
        /// Get String contening every Terminal known and ID of them
        /// </summary>
        [OperationContract]
        string GetTerminalList();

        /// <summary>
        /// Add a port to listen a new Banksys terminal
        /// </summary>
        /// <returns>'OK' if it is good otherwise an error message</returns>
        [OperationContract]
        string AddTerminal(int pPort, string pDescription);

        /// <summary>
        /// Remove a port listener
        /// </summary>
        [OperationContract]
        void RemoveTerminal(int pPort);
        #endregion

        #region DEBUG
        [OperationContract]
        string[] GetTransactionList();

        [OperationContract]
        string GetTransactionReponse(string pID);

        /// <summary>
        /// Returns received time, status, amount, terminal and client for a known ID, or an empty
        /// array.
        /// </summary>
        [OperationContract]
        string[] GetTransactionInfo(string pID);

        /// <summary>
        /// Each entry has the form "port*description".
        /// </summary>
        [OperationContract]
        string[] GetPortListened();

        /// <summary>
        /// Get Terminal Identifier
        /// </summary>
        [OperationContract]
        string[] GetPortStatus(int pPort);
        #endregion
    }
}
