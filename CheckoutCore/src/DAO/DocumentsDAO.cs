/*
 * Holds one document: its id, description, dataset, XML and receipt text, plus a document_files
 * map from string keys to ints. That map has no initializer, so it is null on a new object.
 */
using System.Collections.Generic;

namespace CheckoutCore.DAO
{
    public class DocumentsDAO
    {
        public string document_revisionTimestamp { get; set; }
        public int document_documentId { get; set; }
        public string document_description { get; set; }
        public string document_dataset { get; set; }
        public string document_xml { get; set; }
        public string document_receipt { get; set; }
        public Dictionary<string, int> document_files { get; set; }
    }
}
