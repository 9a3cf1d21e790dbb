using System.Reflection;

namespace SelsaVex.Models
{
    /// <summary>
    /// Base of the named kinds (export types, views, origin types). Each kind is a public static
    /// field of its class, found by reflection, and its name is its text.
    /// </summary>
    public abstract class Enumeration
    {
        public int Id { get; }
        public string Name { get; }

        protected Enumeration(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString() => Name;

        public static IEnumerable<T> GetAll<T>() where T : Enumeration
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Select(field => field.GetValue(null))
                .OfType<T>();
        }
    }
}
