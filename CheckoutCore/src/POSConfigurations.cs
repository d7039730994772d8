/*
 * Reads checkout configurations, their layers and their buttons from the database, leaving out
 * rows whose deleted flag is not 'N'. A configuration and a layer are each returned with their
 * buttons attached by FetchButtons. A configuration gets the buttons with layer id 0, and a layer
 * gets the buttons with its own id under its configuration's id. Buttons carry image file names
 * joined in from storage.
 */
using System;
using System.Collections.Generic;
using Database;
using CheckoutCore.DAO;

namespace CheckoutCore
{
	public class POSConfigurations
	{
		public static ResultSet FetchAvailableConfigurations()
		{
			// Returns the raw result set of all non-deleted configurations, sorted by description.
			return Database.Database.Query("SELECT * FROM `POSConfigurations` WHERE `config_deleted` = 'N' ORDER BY `config_description` ASC");
		}

		public static POSConfigurationsDAO FetchConfiguration (Int32 ConfigurationId)
		{
			// The logo file name is built as hash, dot, extension from the joined Storage row and
			// aliased as config_customerDisplayDefaultLogoStorageHash. When no Storage row
			// matches, the concatenation yields NULL.
			String Query = "SELECT `POSConfigurations`.*, `config_customerDisplayDefaultLogoStorageHash` || '.' || `storage_extension` AS `config_customerDisplayDefaultLogoStorageHash` FROM `POSConfigurations` LEFT JOIN `Storage` ON `config_customerDisplayDefaultLogoStorageId` = `storage_storageId` WHERE `config_configId` = ? AND `config_deleted` = 'N'";
			QueryParams Params = new QueryParams ();
			Params.Add (ConfigurationId);
			
			POSConfigurationsDAO Config = Database.Database.Query(Query, Params).Fetch<POSConfigurationsDAO> ();
			Config.config_buttons = FetchButtons (ConfigurationId, 0);

			return Config;
		}

		public static POSConfigurationsLayersDAO FetchLayer (Int32 LayerId)
		{
			String Query = "SELECT * FROM `POSConfigurationsLayers` WHERE `layer_layerId` = ? AND `layer_deleted` = 'N'";
			QueryParams Params = new QueryParams ();
			Params.Add (LayerId);
			
			POSConfigurationsLayersDAO Layer = Database.Database.Query(Query, Params).Fetch<POSConfigurationsLayersDAO> ();
			Layer.layer_buttons = FetchButtons (Layer.layer_configId, Layer.layer_layerId);

			return Layer;
		}

		public static List<POSConfigurationsButtonsDAO> FetchButtons (Int32 ConfigurationId, Int32 LayerId)
		{
			// Uses two Storage joins: ImageStorage for the button's own image, and ArticleStorage
			// for the linked article's non-deleted file with priority 1. Each join yields an id,
			// hash.extension, thumbnail.extension and the bare extension under button_display
			// names.
			String Query = "SELECT `POSConfigurationsButtons`.*, `ImageStorage`.`storage_storageId` AS `button_displayStorageId`, `ImageStorage`.`storage_hash` || '.' || `ImageStorage`.`storage_extension` AS `button_displayStorageHash`, `ImageStorage`.`storage_thumbnail` || '.' || `ImageStorage`.`storage_extension` AS `button_displayStorageThumbnail`, `ImageStorage`.`storage_extension` AS `button_displayStorageExtension`, `ArticleStorage`.`storage_storageId` AS `button_displayArticleImageStorageId`, `ArticleStorage`.`storage_hash` || '.' || `ArticleStorage`.`storage_extension` AS `button_displayArticleImageHash`, `ArticleStorage`.`storage_thumbnail` || '.' || `ArticleStorage`.`storage_extension` AS `button_displayArticleImageThumbnail`, `ArticleStorage`.`storage_extension` AS `button_displayArticleImageExtension` FROM `POSConfigurationsButtons` LEFT JOIN `Storage` `ImageStorage` ON `button_displayStorageId` = `ImageStorage`.`storage_storageId`LEFT JOIN `ArticlesFiles` ON `button_articleId` = `file_articleId` AND `file_priority` = 1 AND `file_deleted` = 'N' LEFT JOIN `Storage` `ArticleStorage` ON `file_storageId` = `ArticleStorage`.`storage_storageId`WHERE `button_configId` = ? AND `button_layerId` = ? AND `button_deleted` = 'N'";
			
			QueryParams Params = new QueryParams ();
			Params.Add (ConfigurationId);
			Params.Add (LayerId);
			
			// The query has no ORDER BY, so buttons come back in no defined order.
			return Database.Database.Query (Query, Params).FetchAll <POSConfigurationsButtonsDAO> ();
		}

	}
}
