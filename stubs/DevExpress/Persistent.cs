// Stands in for the XAF attributes of DevExpress.Persistent.Base and DevExpress.Persistent.Validation
// that SmartCheck.Module puts on its business classes (UI and validation metadata; they only hold their values).
using System;

namespace DevExpress.Persistent.Base
{
  public class DefaultClassOptionsAttribute : Attribute { }
  public class NavigationItemAttribute : Attribute
  {
    public NavigationItemAttribute(bool isNavigationItem) { IsNavigationItem = isNavigationItem; }
    public NavigationItemAttribute(string groupName) { IsNavigationItem = true; GroupName = groupName; }
    public bool IsNavigationItem { get; }
    public string GroupName { get; }
  }
  public class ImageNameAttribute : Attribute { public ImageNameAttribute(string imageName) { ImageName = imageName; } public string ImageName { get; } }
  public class VisibleInDetailViewAttribute : Attribute { public VisibleInDetailViewAttribute(bool value) { Value = value; } public bool Value { get; } }
  public class VisibleInListViewAttribute : Attribute { public VisibleInListViewAttribute(bool value) { Value = value; } public bool Value { get; } }
}

namespace DevExpress.Persistent.Validation
{
  public enum DefaultContexts { Save, Delete }

  /// <summary>
  /// Nothing here reads Criteria or checks objects on save; in XAF the Validation module evaluates
  /// these rules.
  /// </summary>
  public class RuleObjectExistsAttribute : Attribute
  {
    public RuleObjectExistsAttribute(string id, DefaultContexts targetContexts, string criteria) { Id = id; TargetContexts = targetContexts; Criteria = criteria; }
    public string Id { get; }
    public DefaultContexts TargetContexts { get; }
    public string Criteria { get; }
    public bool InvertResult { get; set; }
    public string CustomMessageTemplate { get; set; }
  }

  public class RuleCriteriaAttribute : Attribute
  {
    public RuleCriteriaAttribute(string id, DefaultContexts targetContexts, string criteria) { Id = id; TargetContexts = targetContexts; Criteria = criteria; }
    public string Id { get; }
    public DefaultContexts TargetContexts { get; }
    public string Criteria { get; }
    public string CustomMessageTemplate { get; set; }
  }
}
