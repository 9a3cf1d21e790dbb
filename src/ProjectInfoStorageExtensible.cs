/*
 * Stores per-document settings as one JSON object kept in the single string field of an
 * extensible-storage entity, apart from the fixed-field schema used for the project link. The
 * origin-type accessors go through the generic Read and Write, and both use ReadObject, which
 * locates schema, storage element and entity without creating anything. Write merges one key into
 * the existing object and saves the whole JSON text back in its own transaction, creating schema,
 * storage element and entity on first use.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json.Linq;

namespace SelsaVex
{
	internal class ProjectInfoStorageExtensible
	{
		private static readonly Guid COVE_SCHEMA_GUID = new Guid("{6F374308-9C59-42AE-ACC3-A77EF45EC148}");
		private static readonly string COVE_SCHEMA_NAME = "ProjectInfoStorageExtensible";

		private static readonly string COVE_SCHEMA_FIELDNAME = "data";
		private static readonly string COVE_SCHEMA_FIELD_DEFAULT_VALUE = "{}";

		private static readonly string COVE_DATASTORAGE_NAME = "covetool_project_info_extensible";

		private static readonly string KEY_MODEL_ORIGIN_TYPE = "origin_type";

		/// <summary>
		/// The Description attributes hold display labels, while what is stored is the member name
		/// from ToString, so renaming a member stops earlier stored values from parsing.
		/// </summary>
		internal enum CoveOriginType
		{
			[Description("Internal Origin")] InternalOrigin,
			[Description("Project Base Point (recommended)")] BasePoint,
			[Description("Project Survey Point")] SurveyPoint
		}

		public static CoveOriginType GetCoveOriginType(Document document)
		{
			// Example: with nothing stored the value is "", TryParse fails and result keeps its
			// default, InternalOrigin as the first member; a stored "SurveyPoint" yields
			// SurveyPoint.
			var value = Read<string>(document, KEY_MODEL_ORIGIN_TYPE, "");
			Enum.TryParse(value, out CoveOriginType result);
			return result;


		}

		public static void SetCoveOriginType(Document document, CoveOriginType coveOriginType)
		{
			Write(document, KEY_MODEL_ORIGIN_TYPE, coveOriginType.ToString());
		}

		private static T Read<T>(Document document, string key, T defaultValue)
		{
			var obj = ReadObject(document);
			if (obj == null) return defaultValue;

			// A missing schema, storage element, entity or field, unparseable JSON, or an absent
			// key all fall back to defaultValue.
			if (!obj.TryGetValue(key, out var jtoken)) return defaultValue;
			return jtoken.ToObject<T>();
		}

		private static JObject ReadObject(Document document)
		{
			var schema = GetSchema(false);
			if (schema == null) return null;

			var dataStorage = GetDataStorage(document, schema, false);
			if (dataStorage == null) return null;

			var entity = GetDataStorageEntity(dataStorage, schema, false);
			if (entity == null || !entity.IsValid()) return null;

			var field = schema.GetField(COVE_SCHEMA_FIELDNAME);
			if (field == null) return null;

			if (!entity.RecognizedField(field)) return null;
			var json = entity.Get<string>(field);
			// Null or blank text counts as no data, while the default "{}" of a new entity parses
			// to an empty object.
			if (string.IsNullOrWhiteSpace(json)) return null;

			try
			{
				return JObject.Parse(json);
			}
			catch
			{
				return null;
			}
		}

		private static void Write(Document document, string key, object value)
		{
			using (var t = new Transaction(document, "Store data"))
			{
				t.Start();

				// Existing keys are loaded first so writing one keeps the rest; e.g. {"x":1} plus
				// origin_type BasePoint is saved as {"x":1,"origin_type":"BasePoint"}. Text that
				// fails to parse is replaced by a new object holding only this key.
				var obj = ReadObject(document) ?? new JObject();

				var schema = GetSchema(true);
				var dataStorage = GetDataStorage(document, schema, true);
				var entity = GetDataStorageEntity(dataStorage, schema, true);
				var field = schema.GetField(COVE_SCHEMA_FIELDNAME);

				obj[key] = JToken.FromObject(value);
				var json = obj.ToString();


				entity.Set(field, json);
				dataStorage.SetEntity(entity);

				// Nothing here is caught, so if a step throws, the transaction is disposed without
				// Commit and its changes are rolled back.
				t.Commit();
			}
		}

		private static Schema GetSchema(bool create)
		{
			var schema = Schema.Lookup(COVE_SCHEMA_GUID);
			if (schema == null || !schema.IsValidObject)
				if (create)
				{
					var sb = new SchemaBuilder(COVE_SCHEMA_GUID);
					sb.SetSchemaName(COVE_SCHEMA_NAME);
					sb.AddSimpleField(COVE_SCHEMA_FIELDNAME, typeof(string));
					schema = sb.Finish();
				}

			return schema;
		}

		private static DataStorage GetDataStorage(Document document, Schema schema, bool create)
		{
			var filter = new ExtensibleStorageFilter(schema.GUID);
			var dataStorage = new FilteredElementCollector(document).OfClass(typeof(DataStorage)).WherePasses(filter)
				.Where(e => COVE_DATASTORAGE_NAME == e.Name).FirstOrDefault() as DataStorage;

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
				entity = new Entity(schema);
				// Seeding the field with "{}" means a read right after creation yields an empty
				// object rather than no data.
				entity.Set(COVE_SCHEMA_FIELDNAME, COVE_SCHEMA_FIELD_DEFAULT_VALUE);
				dataStorage.SetEntity(entity);
			}

			return entity;
		}
	}
}
