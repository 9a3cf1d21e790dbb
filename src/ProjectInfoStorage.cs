/*
 * Keeps the cove.tool project link as four string fields of a Revit extensible-storage entity on a
 * named DataStorage element in the document. Get resolves the schema, then the storage element,
 * then its entity, creating each only when create is true, and in that case writes the value
 * before reading the key back. All of it runs in one transaction that is committed only when a
 * write succeeded; a call with create false is always rolled back, so it leaves the document as it
 * was.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SelsaVex
{
	internal class ProjectInfoStorage
	{
		/// <summary>
		///     Try to get or set a project information parameter from the model.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="returnVal"></param>
		/// <param name="create"></param>
		/// <returns></returns>
		public static bool Get(string key, string value, out string returnVal, bool create = true)
		{
			// Works on the shared Globals.DbDoc, so that document must be assigned first, as the
			// ProjectForm constructor does.
			var doc = Globals.DbDoc;
			returnVal = "";

			var success = false;
			using (var t = new Transaction(doc, "Set covetool data"))
			{
				t.Start();
				try
				{
					var schema = GetSchema(create);
					// Any failure along the chain, such as no schema on a call with create false,
					// throws here or later and is swallowed, leaving success false and returnVal
					// empty.
					if (schema == null) throw new Exception("No Schema");

					var dataStorage = GetDataStorage(doc, schema, create);
					if (dataStorage == null) throw new Exception("No Datastorage");

					var entity = GetDataStorageEntity(dataStorage, schema, create);
					if (entity == null || !entity.IsValid()) throw new Exception("No valid entity");

					if (create)
					{
						entity.Set(key, value);
						dataStorage.SetEntity(entity);
					}

					// With create true this reads back what was just written; with create false it
					// reads whatever the stored entity holds for key.
					returnVal = entity.Get<string>(key);
					success = true;
				}
				catch (Exception)
				{
					// Do nothing. If `success` is false, the below `if` will handle it
				}

				if (success & create)
					t.Commit();
				else
					t.RollBack();
			}

			return success;
		}

		private static readonly Guid COVE_SCHEMA_GUID = new Guid("{93EB622F-AE65-4801-8BE3-2BA1B754A966}");
		private static readonly string COVE_SCHEMA_NAME = "ProjectInfoStorage";
		private static readonly string COVE_SCHEMA_FIELD_PROJECT_ID = "project_id";
		private static readonly string COVE_SCHEMA_FIELD_PROJECT_NAME = "project_name";
		private static readonly string COVE_SCHEMA_FIELD_USERNAME = "username";
		private static readonly string COVE_DATASTORAGE_NAME = "covetool_project_info";
		private static readonly string COVE_SELECTED_BUILDINGTYPE = "building_type";

		private static Schema GetSchema(bool create)
		{
			var schema = Schema.Lookup(COVE_SCHEMA_GUID);
			if (schema == null || !schema.IsValidObject)
				if (create)
				{
					var sb = new SchemaBuilder(COVE_SCHEMA_GUID);
					sb.SetSchemaName(COVE_SCHEMA_NAME);

					sb.AddSimpleField(COVE_SCHEMA_FIELD_PROJECT_ID, typeof(string));
					sb.AddSimpleField(COVE_SCHEMA_FIELD_PROJECT_NAME, typeof(string));
					sb.AddSimpleField(COVE_SCHEMA_FIELD_USERNAME, typeof(string));
					sb.AddSimpleField(COVE_SELECTED_BUILDINGTYPE, typeof(string));

					schema = sb.Finish();
				}

			return schema;
		}

		private static DataStorage GetDataStorage(Document document, Schema schema, bool create)
		{
			var filter = new ExtensibleStorageFilter(schema.GUID);
			var dataStorage = new FilteredElementCollector(document).OfClass(typeof(DataStorage)).WherePasses(filter)
				.Where(e => COVE_DATASTORAGE_NAME == e.Name).FirstOrDefault() as DataStorage;

			// The lookup matches both the schema GUID and the fixed element name, so only this
			// element is reused, and a new one is made only when none matches and create is true.
			if (dataStorage == null & create)
			{
				dataStorage = DataStorage.Create(document);
				dataStorage.Name = COVE_DATASTORAGE_NAME;
			}

			return dataStorage;
		}

		private static Entity GetDataStorageEntity(DataStorage dataStorage, Schema schema, bool create)
		{
			var entity = dataStorage.GetEntity(schema);

			if ((entity == null || !entity.IsValid()) & create)
			{
				// A fresh entity gets all four fields set to empty strings, so a later read of any
				// of them yields "" instead of an unset value.
				entity = new Entity(schema);
				entity.Set(COVE_SCHEMA_FIELD_PROJECT_ID, "");
				entity.Set(COVE_SCHEMA_FIELD_PROJECT_NAME, "");
				entity.Set(COVE_SCHEMA_FIELD_USERNAME, "");
				entity.Set(COVE_SELECTED_BUILDINGTYPE, "");
				dataStorage.SetEntity(entity);
			}

			return entity;
		}
	}
}
