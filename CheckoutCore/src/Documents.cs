/*
 * Reads document records, either by dataset type as a raw result set or one at a time with their
 * linked files. FetchDocument runs two queries, first the document row and then its non-deleted
 * files. It folds the files into a dictionary from file reference to storage id on the returned
 * object.
 */
using Database;
using System;
using System.Collections.Generic;
using System.Text;

namespace CheckoutCore
{

    public class Documents
    {
        // ------------------------------------------------------------------------------
        // Returns the document record of the specified [DocumentId] with its linked files
        // ------------------------------------------------------------------------------
        public static DAO.DocumentsDAO FetchDocument(int DocumentId)
        {
            DAO.DocumentsDAO Document = Database.Database.Query(
                "SELECT * FROM `Documents` WHERE `document_documentId` = ? AND `document_deleted` = 'N'",
                new QueryParams() { DocumentId }
                ).Fetch<DAO.DocumentsDAO>();

            // Fetch files
            Document.document_files = new Dictionary<string, int>();
            // The files are looked up by the id on the fetched record after document_files has
            // been replaced by a new empty dictionary, so any earlier content is dropped.
            ResultSet Files = GetDocumentFiles(Document.document_documentId);

            // Each file_reference must be unique within a document, since Dictionary.Add throws on
            // a repeated key; a document without files keeps an empty dictionary.
            while(Files.Read())
                Document.document_files.Add(Files.GetString("file_reference"), Files.GetInt("file_storageId"));

            return Document;
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Returns all documents based on type
        // ------------------------------------------------------------------------------
        public static ResultSet FetchDocuments(string Type)
        {
            // Type is compared exactly against document_dataset, with no wildcard matching.
            return Database.Database.Query(
                "SELECT * FROM `Documents` WHERE `document_dataset` = ? AND `document_deleted` = 'N'",
                new QueryParams() { Type }
                );
        }
        // ------------------------------------------------------------------------------
        // Fetch all files linked to the document
        private static ResultSet GetDocumentFiles(int DocumentId)
        {
            return Database.Database.Query(
                "SELECT * FROM `DocumentsFiles` WHERE `file_documentId` = ? AND `file_deleted` = 'N'",
                new QueryParams() { DocumentId }
                );
        }
        // ------------------------------------------------------------------------------

    }


}
