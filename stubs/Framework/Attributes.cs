// Stand-in for the vendor framework's attributes (the real framework can't be had): the
// metadata the plug-in's classes carry. The data layer reads the ones that shape tables.
using System;

namespace Forks.EnterpriseServices
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class LogicNameAttribute : Attribute
    {
        public LogicNameAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BOClassAttribute : Attribute { }
}

namespace Forks.EnterpriseServices.InfoAttributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationEnabledAttribute : Attribute { }
}

namespace Forks.EnterpriseServices.DataDictionary
{
    public enum IndexType { None, Normal, Unique }
}

namespace Forks.EnterpriseServices.DomainObjects2
{
    using Forks.EnterpriseServices.DataDictionary;

    public enum KeyGenType { Identity, Custom }

    /// <summary>Names the key property; without it a DMO's key is ID, made by the database.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class KeyFieldAttribute : Attribute
    {
        public KeyFieldAttribute(string name, KeyGenType genType) { Name = name; GenType = genType; }
        public string Name { get; private set; }
        public KeyGenType GenType { get; private set; }
    }

    /// <summary>A property read from another DMO's property through the property's [Join].</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReferenceToAttribute : Attribute
    {
        public ReferenceToAttribute(Type type, string property) { Type = type; Property = property; }
        public Type Type { get; private set; }
        public string Property { get; private set; }
    }

    /// <summary>Joins a local column to a column of the referenced or child DMO.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class JoinAttribute : Attribute
    {
        public JoinAttribute(string local, string remote) { Local = local; Remote = remote; }
        public string Local { get; private set; }
        public string Remote { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : Attribute
    {
        public OneToManyAttribute(Type type) { Type = type; }
        public OneToManyAttribute(Type type, string orderBy, bool desc) { Type = type; OrderBy = orderBy; Desc = desc; }
        public Type Type { get; private set; }
        public string OrderBy { get; private set; }
        public bool Desc { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NonDmoPropertyAttribute : Attribute { }

    /// <summary>The class is a view, made from its ICreateView.CreateView() SQL.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MapToViewAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class DbColumnAttribute : Attribute
    {
        public bool AllowNull { get; set; }
        public object DefaultValue { get; set; }
        public IndexType Index { get; set; }
        public System.Data.SqlDbType DbType { get; set; }
    }

    /// <summary>Column settings given on the class, for a property it inherits.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class DBCColumnAttribute : Attribute
    {
        public DBCColumnAttribute(string name) { Name = name; Unique = true; }
        public string Name { get; private set; }
        public object DefaultValue { get; set; }
        public bool Unique { get; set; }
    }

    /// <summary>A bill type's ID: the module's base plus the type's offset in it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DmoTypeIDAttribute : Attribute
    {
        public DmoTypeIDAttribute(int moduleID, byte offset) { ID = (short)(moduleID + offset); }
        public short ID { get; private set; }

        public static short GetID(Type type)
        {
            var attr = (DmoTypeIDAttribute)GetCustomAttribute(type, typeof(DmoTypeIDAttribute));
            if (attr == null)
                throw new Exception(string.Format("{0} has no DmoTypeID", type.FullName));
            return attr.ID;
        }
    }
}

namespace Forks.EnterpriseServices.DataForm
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DFClassAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class DFPromptAttribute : Attribute
    {
        public DFPromptAttribute(string prompt) { Prompt = prompt; }
        public string Prompt { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DFCPromptAttribute : Attribute
    {
        public DFCPromptAttribute(string prompt) { Prompt = prompt; }
        public string Prompt { get; private set; }
        public string Property { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DFNotEmptyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class DFBoolDisplayFormatterAttribute : Attribute
    {
        public DFBoolDisplayFormatterAttribute(string trueText, string falseText) { TrueText = trueText; FalseText = falseText; }
        public string TrueText { get; private set; }
        public string FalseText { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DFExtPropertyAttribute : Attribute
    {
        public DFExtPropertyAttribute(string name, string value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DFDataKindAttribute : Attribute
    {
        public DFDataKindAttribute(string kind) { Kind = kind; }
        public string Kind { get; private set; }
    }
}

namespace Forks.EnterpriseServices.BusinessInterfaces
{
    /// <summary>Names the class that BIFactory makes for the interface.</summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class BusinessInterfaceAttribute : Attribute
    {
        public BusinessInterfaceAttribute(Type type) { Type = type; }
        public Type Type { get; private set; }
    }
}

namespace FendaVan.WebPluginFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BLExportAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Method)]
    public class LogAttribute : Attribute
    {
        public bool Disabled { get; set; }
    }
}

namespace FendaVan.WebPluginFramework.Install
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataPatchAttribute : Attribute { }
}

namespace FendaVan.WPFFrameworks
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EditUrlAttribute : Attribute
    {
        public EditUrlAttribute(string url) { Url = url; }
        public string Url { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BLTypeAttribute : Attribute
    {
        public BLTypeAttribute(Type type) { Type = type; }
        public Type Type { get; private set; }
    }

    /// <summary>Marks a bill that posts movement bills to the storage system.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StorageInOutStoreBillAttribute : Attribute { }
}
