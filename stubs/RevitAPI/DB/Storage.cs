// Stand-in for the Revit API: extensible storage (schemas, entities, DataStorage). Written from the add-in's callers; not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>Schemas live in one registry per process, as in a Revit session.</summary>
    public class Schema
    {
        static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();
        readonly List<Field> fields = new List<Field>();

        Schema(Guid guid, string name, IEnumerable<FieldBuilder> fieldBuilders)
        {
            GUID = guid;
            SchemaName = name;
            foreach (var fb in fieldBuilders) fields.Add(new Field(this, fb.FieldName, fb.ValueType));
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        /// <summary>
        /// Always true in this stub, unlike Revit, where a Schema object reports false once its
        /// schema has been erased from the session.
        /// </summary>
        public bool IsValidObject => true;

        public static Schema Lookup(Guid guid)
        {
            lock (registry) return registry.TryGetValue(guid, out var s) ? s : null;
        }

        public static IList<Schema> ListSchemas()
        {
            lock (registry) return registry.Values.ToList();
        }

        public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);
        public IList<Field> ListFields() => fields.ToList();

        internal static Schema StandInRegister(Guid guid, string name, IEnumerable<FieldBuilder> fieldBuilders)
        {
            lock (registry)
            {
                if (registry.ContainsKey(guid))
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("A schema with this GUID already exists.");
                var schema = new Schema(guid, name, fieldBuilders);
                registry.Add(guid, schema);
                return schema;
            }
        }
    }

    public class SchemaBuilder
    {
        readonly Guid guid;
        readonly List<FieldBuilder> fields = new List<FieldBuilder>();
        string name;

        public SchemaBuilder(Guid guid) { this.guid = guid; }

        /// <summary>
        /// Any string is accepted here, unlike Revit's SchemaBuilder, which throws when the name is
        /// not an acceptable identifier.
        /// </summary>
        public SchemaBuilder SetSchemaName(string schemaName)
        {
            name = schemaName;
            return this;
        }

        /// <summary>
        /// Only empty or repeated names are rejected here; Revit also throws for a field name that
        /// is not an acceptable identifier and for a value type that extensible storage does not
        /// support.
        /// </summary>
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            if (string.IsNullOrEmpty(fieldName) || fields.Any(f => f.FieldName == fieldName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The field name is empty or already used.");
            var fb = new FieldBuilder(fieldName, fieldType);
            fields.Add(fb);
            return fb;
        }

        public Schema Finish()
        {
            if (string.IsNullOrEmpty(name))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The schema has no name.");
            return Schema.StandInRegister(guid, name, fields);
        }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string fieldName, Type valueType) { FieldName = fieldName; ValueType = valueType; }
        internal string FieldName { get; }
        internal Type ValueType { get; }
    }

    public class Field
    {
        internal Field(Schema schema, string fieldName, Type valueType) { Schema = schema; FieldName = fieldName; ValueType = valueType; }
        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
    }

    public class Entity
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>An invalid entity.</summary>
        public Entity() { }

        public Entity(Schema schema)
        {
            Schema = schema ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The schema is null.");
        }

        public Schema Schema { get; }
        public bool IsValid() => Schema != null;

        public bool RecognizedField(Field field) =>
            Schema != null && field != null && field.Schema == Schema;

        public T Get<T>(Field field) => GetValue<T>(FieldOf(field?.FieldName));
        public T Get<T>(string fieldName) => GetValue<T>(FieldOf(fieldName));

        T GetValue<T>(Field field)
        {
            CheckType<T>(field);
            if (values.TryGetValue(field.FieldName, out var v)) return (T)v;
            return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
        }

        public void Set<T>(Field field, T value) => SetValue(FieldOf(field?.FieldName), value);
        public void Set<T>(string fieldName, T value) => SetValue(FieldOf(fieldName), value);

        void SetValue<T>(Field field, T value)
        {
            CheckType<T>(field);
            values[field.FieldName] = value;
        }

        Field FieldOf(string fieldName)
        {
            if (Schema == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The entity is not valid.");
            return Schema.GetField(fieldName ?? "") ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The field is not in the entity's schema.");
        }

        static void CheckType<T>(Field field)
        {
            if (field.ValueType != typeof(T))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The field {field.FieldName} holds {field.ValueType.Name}, not {typeof(T).Name}.");
        }

        internal Entity StandInCopy()
        {
            var copy = Schema == null ? new Entity() : new Entity(Schema);
            foreach (var kv in values) copy.values[kv.Key] = kv.Value;
            return copy;
        }
    }

    public class DataStorage : Element
    {
        public static DataStorage Create(Document document)
        {
            document.StandInCheckModifiable();
            return document.AddElement(new DataStorage());
        }

        internal override bool StandInIsModelElement => false;
    }

    public class ExtensibleStorageFilter : ElementFilter
    {
        readonly Guid schemaGuid;
        public ExtensibleStorageFilter(Guid schemaGuid) { this.schemaGuid = schemaGuid; }
        public override bool PassesFilter(Element element)
        {
            var schema = Schema.Lookup(schemaGuid);
            return schema != null && element.GetEntity(schema).IsValid();
        }
    }
}
