/*
 * Abstract base for database items whose values live in a lazily built dictionary of typed
 * attribute objects, each created from metadata supplied by the database's attribute provider and
 * seeded from an XML owner element. State is partly derived: an item with no explicit state
 * reports Modified once any loaded attribute is dirty, and that state decides which batch XML is
 * produced (an id-only element for deletes, dirty updateable attributes for updates,
 * creation-relevant attributes for new items). Setters, template attachment and merges from Simple
 * items route values through database lookups for locale strings, categories, options and policies
 * before storing them. Refresh discards the loaded attributes so the next access rebuilds them
 * from a new element.
 */
using System;
using System.Runtime.CompilerServices;
using Nordalix.Database.Administration.Core;
using Microsoft.CSharp.RuntimeBinder;
namespace Nordalix.Database.Administration.Full{using System;using System.Collections.Generic;using System.Linq;using System.Xml.Linq;using Nordalix.Database.Administration.Core.Templates;using Nordalix.Database.Administration.Full.Interfaces;using Nordalix.Database.Administration.Full.Meta;using log4net;public abstract class AttributedItem:Nordalix.Database.Administration.Core.AttributedItemBase,Nordalix.Database.Administration.Full.Interfaces.IBatchItem{protected List<Nordalix.Database.Administration.Core.Attribute>ParentAttributes=new List<Nordalix.Database.Administration.Core.Attribute>();protected AttributedItem(Database database,object collection){if(database == null){throw new ArgumentRequiredException("database");}Database = database;Collection = collection;}protected static readonly ILog Log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);private Dictionary<string,Attribute> _attributes;private Dictionary<string,Attribute> Attributes{get {if(_attributes == null){LoadAttributes();} return _attributes;}}private object Collection{get;set;}public  Database Database{get;private set;}public override int Id{get { return base.Id;}
// The id attribute (key "id" plus Owner, e.g. "idtable") is kept in sync only when attributes are
// already loaded; otherwise FinalizeLoadedAttribute seeds it when they load. The false argument
// skips validation.
internal set{base.Id = value;if(_attributes == null){return;}Attribute attribute;if(_attributes.TryGetValue(string.Format("id{0}",Owner),out attribute)){attribute.SetValue(value,false);}

}}private AttributeMetadataKey _metadataKey;public AttributeMetadataKey MetadataKey{get {return _metadataKey ?? new AttributeMetadataKey(Owner);}

// MetadataKey falls back to a fresh key built from Owner when none was set. The State getter only
// upgrades Undefined: it becomes Modified if any already-loaded attribute is dirty, and unloaded
// attributes are not loaded just to check. Any explicit base state is returned unchanged.
protected set {_metadataKey = value;}}protected XElement OwnerElement{get;set;}public override ItemState State{get {var state=base.State;if(state == ItemState.Undefined){var hasDirtyAttributes=false;if(_attributes != null){hasDirtyAttributes = _attributes.Values.ToList().Any(a => a.IsDirty);}
if(!hasDirtyAttributes){return ItemState.Undefined;}
return ItemState.Modified;}
return state;}
// Setting Undefined clears every loaded attribute's dirty flag; without this the getter would
// immediately report Modified again.
internal set{base.State = value;if(value != ItemState.Undefined || _attributes == null){return;}
// The template is resolved lazily by the name in "databasetemplate" and cached; a blank name
// leaves it null.
_attributes.Values.ToList().ForEach(a => a.IsDirty = false);}}public override Template Template{get {if(_template == null && !string.IsNullOrWhiteSpace(GetAttribute("databasetemplate"))){_template = Database.Templates.Lookup(GetAttribute("databasetemplate"));}
return _template;}
// Each loaded attribute becomes one XML attribute via ToString. A conversion failure is logged
// with owner, id and name, then rethrown, so no partial element is returned.
internal set{base.Template = value;}}public virtual XElement Xml{get {var element=new XElement(Owner);foreach(var attribute in this){var value="undefined";try{value = attribute.ToString();element.Add(new XAttribute(attribute.Metadata.Name,value));}
catch(Exception ex){Log.ErrorFormat("Failed to add attribute to xml. [owner={0}, id={1}, name={2}, value={3}]\n{4}",Owner,Id,attribute.Metadata.Name,value,ex.Message);throw;}}
// Subclass hook: returning true means the subclass has written the attribute itself, so
// GetBatchXml skips its default serialisation.
return element;}}protected virtual bool AddBatchAttributeNew(XElement element,Core.Attribute attribute){return false;}
protected virtual bool AddBatchAttributeUpdate(XElement element,Core.Attribute attribute){return false;}
/// <summary>
/// The item must still carry idold; any other id throws. Assigning Id also updates the id attribute
/// through the setter.
/// </summary>
internal void ApplyNewId(int idold,int idnew){if(Id != idold){throw new ApplyIdMismatchException(Id,idold,idnew);}
Log.DebugFormat("Apply new id. [owner={0}, old id={1}, new id={2}]",Owner,idold,idnew);Id = idnew;}
/// <summary>
/// Throws unless a subclass that supports templates overrides it.
/// </summary>
internal virtual void ApplyTemplate(Template template){throw new ItemDoesNotSupportTemplatesException(this);}
protected virtual void AttachTemplate(Template template){if(template == null){throw new ArgumentRequiredException("template");}
// Template attributes with no matching attribute by name are skipped.
Attribute attribute;foreach(TemplateAttribute ta in template.Attributes){attribute = Attribute(ta.Name) as Attribute;if(attribute != null){attribute.ApplyTemplate(ta);}}
// Only an attached template has its name recorded, which is what the Template getter later reads
// back.
if(template.IsAttached){SetAttribute("databasetemplate",template.Name);}}
/// <summary>
/// Forces the lazy load; an unknown name yields null rather than throwing.
/// </summary>
public override Core.Attribute Attribute(string name){Attribute attribute;Attributes.TryGetValue(name,out attribute);return attribute;}
/// <summary>
/// Clean items and items that produce no batch XML are skipped; the XML serves only as a gate here.
/// Deleted items are not validated. The item is queued together with the file objects of its dirty
/// file attributes, under the same state.
/// </summary>
public virtual void CollectBatchItems(Batch batch){var state=State;if(state == ItemState.Undefined){return;}
var element=GetBatchXml();if(element == null){return;}
if(state != ItemState.Deleted){Validate();}
batch.AddItem(this);if(_attributes != null){batch.AddItems(state,_attributes.Values.Where(i => i is IAttributeFile && i.IsDirty).Select(i => {var f = i as IAttributeFile;if(f == null){return null;}
return f.File;}));}}
/// <summary>
/// GetBatchXml may append system locale-string elements to the list first, so those precede the
/// item's own element.
/// </summary>
public void CollectBatchXml(List<XElement>batch){if(batch == null){throw new ArgumentRequiredException("batch");}
var element=GetBatchXml(batch);if(element != null){batch.Add(element);}}
/// <summary>
/// Repeated deletes do nothing and system items are refused. The template is detached before the
/// state changes, and the item removes itself from its owning collection through a runtime-bound
/// Delete call.
/// </summary>
public virtual void Delete(){if(State == ItemState.Deleted){return;}
if(IsSystem){throw new DeleteSystemItemException(Owner,Id);}
DetachTemplate();State = ItemState.Deleted;if(_attributes != null){_attributes.Values.ToList().ForEach(a => a.Delete());}
((dynamic)Collection).Delete(this);}
/// <summary>
/// Returns the template that was detached, or null. Each attribute drops its template link (loading
/// attributes if needed), and the name and cache are cleared.
/// </summary>
public virtual Template DetachTemplate(){var template=Template;if(template == null){return template;}
Attributes.Values.ToList().ForEach(a => a.DetachTemplate());SetAttribute("databasetemplate",string.Empty);_template = null;return template;}
/// <summary>
/// The owner id attribute is matched case-insensitively and seeded with the current Id. Returning
/// false lets a subclass keep an attribute out of the dictionary.
/// </summary>
protected virtual bool FinalizeLoadedAttribute(Attribute attribute){if(string.Compare(attribute.Metadata.Name,string.Format("id{0}",Owner),System.StringComparison.OrdinalIgnoreCase)== 0){attribute.SetValue(Id,false);}

return true;}
/// <summary>
/// A new-item element with no attributes at all is discarded.
/// </summary>
protected virtual bool FinalizeNewXml(XElement element){return element.Attributes().Count() > 0;}
/// <summary>
/// An update needs at least one attribute or child; the id attribute is then appended so the target
/// can be identified, e.g. Owner "user", Id 7 gives iduser="7".
/// </summary>
protected virtual bool FinalizeUpdateXml(XElement element){if(element.Attributes().Count()== 0 &&element.Elements().Count()== 0){return false;}
element.Add(new XAttribute(string.Format("id{0}",Owner),Id));
return true;}
public XElement GetBatchXml(){return GetBatchXml(null);}
/// <summary>
/// Update XML includes a locale-string attribute only when a list is supplied and the value is a
/// new, non-empty string in a system category. That string's own element is queued, and other
/// locale-string changes are left out.
/// </summary>
protected virtual XElement GetBatchXml(List<XElement>batch){var state=State;XElement xml=null;var systemLocaleStrings=new List<XElement>();if(state == ItemState.Deleted){try{xml = new XElement(Owner,new XAttribute(string.Format("id{0}",Owner),Id));}
catch(Exception ex){throw new CreateBatchXmlException(Owner,Id,state,ex);}}
else if(state == ItemState.Modified){xml = new XElement(Owner);foreach(var a in this){try{if(a.IsDirty && a.Metadata.Updateable){if(!AddBatchAttributeUpdate(xml,a)){if(!a.Metadata.IsLocaleString){xml.Add(new XAttribute(a.Metadata.Name,a.ToString()));}

else{if(batch == null){continue;}
var localeString=a.Value as LocaleString;if(localeString != null && localeString.State == ItemState.New && localeString.Category.IsSystem && !localeString.IsEmpty){var localeStringElement=localeString.GetBatchXml();if(localeStringElement != null){xml.Add(new XAttribute(a.Metadata.Name,a.ToString()));systemLocaleStrings.Add(localeStringElement);}}}}}}
catch(Exception ex){throw new CreateBatchXmlException(Owner,Id,state,a.Metadata.Name,ex);}}
try{if(!FinalizeUpdateXml(xml)){xml = null;}}
catch(Exception ex){throw new CreateBatchXmlException(Owner,Id,state,ex);}}
else if(state == ItemState.New){xml = new XElement(Owner);foreach(var a in this){try{if(a.Metadata.InCreation || a.Metadata.Updateable){if(!AddBatchAttributeNew(xml,a)){if(a.Metadata.IsLocaleString){xml.Add(new XAttribute(a.Metadata.Name,a.ToString()));}

else
if(a.Metadata.IsCategory){xml.Add(new XAttribute(a.Metadata.Name,a.ToString()));}

else
if(a.Metadata.HasOptions){xml.Add(new XAttribute(a.Metadata.Name,a.ToString()));}

else
if(a.Metadata.IsPolicy){var policy=a.Value as IPolicy;if(policy != null){xml.Add(new XAttribute(a.Metadata.Name,policy.Id));}}

else{if(a.Metadata.IsNullable){xml.Add(new XAttribute(a.Metadata.Name,a.ToString()));}

// Nullable plain attributes are always written; others only when their text differs
// case-sensitively from the metadata default (default "0": value "0" omitted, "5" written). The
// null check avoids adding the same attribute twice.
if(string.Compare(a.ToString(),a.Metadata.DefaultValueToString(),false)!= 0 && xml.Attribute(a.Metadata.Name)== null){xml.Add(new XAttribute(a.Metadata.Name,a.ToString()));}}}}}
catch(Exception ex){throw new CreateBatchXmlException(Owner,Id,state,a.Metadata.Name,ex);}}
try{if(!FinalizeNewXml(xml)){xml = null;}}
catch(Exception ex){throw new CreateBatchXmlException(Owner,Id,state,ex);}}
// Queued locale strings are added only when the item's own element survives finalisation.
if(xml != null && batch != null && systemLocaleStrings.Count > 0){batch.AddRange(systemLocaleStrings);}

return xml;}
/// <summary>
/// Enumerates a snapshot list, so attribute changes during a foreach do not break iteration; it
/// also triggers loading.
/// </summary>
public override System.Collections.Generic.List<Core.Attribute>.Enumerator GetEnumerator(){return Attributes.Values.Select<Attribute,Core.Attribute>(a => a).ToList().GetEnumerator();}
/// <summary>
/// The attribute class comes from the first matching metadata flag in a fixed order: locale string,
/// array, category, options, policy, user, file. The source is the like-named XML attribute of
/// OwnerElement, or null.
/// </summary>
protected virtual void LoadAttributes(){_attributes = new Dictionary<string,Attribute>();var originalState=State;foreach(var simple in Database.AttributeProvider.GetAttributeMetadataCollection(MetadataKey)){try{var element=OwnerElement != null?OwnerElement.Attribute(simple.Name): null;Attribute attribute;if(simple.IsLocaleString){attribute = new AttributeLocaleString(this,simple,element);}

else
if(simple.IsLocaleStringArray){attribute = new AttributeLocaleStringArray(this,simple,element);}

else
if(simple.IsCategory){attribute = new AttributeCategory(this,simple,element);}

else
if(simple.HasOptions){attribute = new AttributeWithOptions(this,simple,element);}

else
if(simple.IsPolicy){attribute = new AttributePolicy(this,simple,element);}

else
if(simple.IsUser){attribute = new AttributeUser(this,simple,element);}

else
if(simple.IsFile){switch(simple.SourcePrm){case 2: case 22: attribute = new AttributeQuery(this,simple,element); break;
case 11: attribute = new AttributeIcon(this,simple,element); break;
// File attributes with any other SourcePrm value become plain attributes.
default: attribute = new Attribute(this,simple,element); break;}}

else
{attribute = new Attribute(this,simple,element);}

// A duplicate metadata name makes Add throw, and that is wrapped in LoadAttributeException like
// any construction error.
if(FinalizeLoadedAttribute(attribute)){_attributes.Add(simple.Name,attribute);}}

catch(Exception ex){Log.ErrorFormat("Failed to load the attribute '{0}'.\n{1}",simple.Name,ex.Message);throw new LoadAttributeException(simple.Name,Owner,Id,ex);}}

// Constructing attributes may change State; restoring it keeps loading from making the item look
// edited.
if(State != originalState){State = originalState;}}
/// <summary>
/// Nothing is merged from a null or unchanged source.
/// </summary>
internal virtual void Merge(Simple.AttributedItem source){if(source == null || source.State == ItemState.Undefined){return;}
// Local attributes that are missing, or are neither updateable nor creation-time, are skipped.
// Other values are copied when dirty (policies via lookup), or for a new item when they differ
// from the local value.
var isNew=State == ItemState.New;foreach(var sa in source){var a=Attribute(sa.Metadata);if(a != null){if(!a.Metadata.Updateable && !a.Metadata.InCreation){continue;}

// A missing category throws. A missing locale string is added only when the source string is New,
// then it is set without validation and merged.
if(sa.Metadata.IsLocaleString){var localeString=sa.Value as Simple.LocaleString;if(localeString != null){var category=Database.Categories.Lookup(localeString.CategoryId);if(category == null){throw new ItemDoesNotExistException("category",localeString.CategoryId);}
var ls=category.LocaleStrings.Lookup(localeString.Id);if(ls == null && localeString.State == ItemState.New){ls = category.LocaleStrings.Add(localeString);}
if(ls != null){SetAttribute(sa.Metadata.Name,ls,false);ls.Merge(localeString);}}}

else
if(sa.Metadata.IsCategory){var simple=sa.Value as Simple.Category;if(simple != null){var category=Database.Categories.Lookup(simple.Id);if(category == null && simple.State == ItemState.New){Database.SimpleDatabase.MergeCategory(simple);category = Database.Categories.Lookup(simple.Id);if(category == null){category = Database.Categories.Add(simple);}}
// A new category is first merged into SimpleDatabase and looked up again, and is added directly
// only if still absent. A dirty source with no category value clears the attribute.
if(category != null){SetAttribute(sa.Metadata.Name,category,false);category.Merge(simple);}}

else
if(sa.IsDirty){SetAttribute(sa.Metadata.Name,null,false);}}

else
if(sa.IsDirty){if(sa.Metadata.IsPolicy){a.Value = Database.Policies.Lookup(sa.Value);}

else
if(sa.Metadata.IsFile){a.Value = sa.Value;}

else
{a.Value = sa.Value;}}

else
if(isNew){if(sa.Metadata.IsPolicy){if(GetAttribute(sa.Metadata.Name,0)!= source.GetAttribute(sa.Metadata.Name,0)){SetAttribute(sa.Metadata.Name,Database.Policies.Lookup(sa.Value),false);}}

else
if(sa.Metadata.IsFile){SetAttribute(sa.Metadata.Name,sa.Value,false);}

else
if(string.Compare(GetAttribute(sa.Metadata.Name),source.GetAttribute(sa.Metadata.Name),false)!= 0){SetAttribute(sa.Metadata.Name,sa.Value,false);}}}}}
/// <summary>
/// Called from ValidateAttribute after base validation, so every registered parent attribute can
/// check the child's change.
/// </summary>
protected void NotifyParentAttributes(string attribute,object value,bool changing){ParentAttributes.ForEach(a => a.ValidateChildAttribute(attribute,value,changing));}
/// <summary>
/// Duplicate registrations are ignored; UnregisterParentAttribute likewise ignores unknown
/// attributes.
/// </summary>
internal void RegisterParentAttribute(Core.Attribute attribute){if(!ParentAttributes.Contains(attribute)){ParentAttributes.Add(attribute);}}
internal virtual void Refresh(XElement element){if(element == null){throw new ArgumentRequiredException("element");}
// With _attributes null, the next access rebuilds from the new element, and the State setter has
// no dirty flags to clear.
_attributes = null;OwnerElement = element;State = ItemState.Undefined;}
public override void SetAttribute(string name,object value){SetAttribute(name,value,true);
}
/// <summary>
/// Booleans become 1 or 0 before the kind-specific lookup (true gives 1). Unknown names are
/// silently ignored.
/// </summary>
internal override void SetAttribute(string name,object value,bool validate){var attribute=Attribute(name)as Attribute;if(attribute != null){if(value is bool){value = (bool)value?1 : 0;}
if(attribute.Metadata.IsLocaleString){attribute.SetValue(Database.Categories.LookupString(value),validate);}

else
if(attribute.Metadata.IsCategory){attribute.SetValue(Database.Categories.Lookup(value),validate);}

else
if(attribute.Metadata.HasOptions){attribute.SetValue(attribute.Metadata.Options.Lookup(value),validate);}

else
if(attribute.Metadata.IsPolicy){attribute.SetValue(Database.Policies.Lookup(value),validate);}

else
{attribute.SetValue(value,validate);}}}
/// <summary>
/// Keyed by metadata name; a conversion failure is logged at debug level and rethrown.
/// </summary>
protected Dictionary<string,Core.Attribute>ToSimpleAttributes(){var attributes=new Dictionary<string,Core.Attribute>();foreach(var a in Attributes.Values.ToArray()){try{attributes.Add(a.Metadata.Name,a.ToSimple());}
catch(Exception ex){Log.DebugFormat("Failed to convert attribute to simple. [owner={0}, attribute={1}]\n{2}",Owner,a.Metadata.Name,ex.Message);throw;}}
return attributes;}
internal void UnregisterParentAttribute(Core.Attribute attribute){if(ParentAttributes.Contains(attribute)){ParentAttributes.Remove(attribute);}}
/// <summary>
/// No-op hook; CollectBatchItems calls it for every non-deleted item it queues.
/// </summary>
public virtual void Validate(){}
internal override void ValidateAttribute(string name,object value,bool changing){base.ValidateAttribute(name,value,changing);NotifyParentAttributes(name,value,changing);}}}
