/*
 * Declares attribute types that carry metadata only and have no behavior of their own. The three
 * assembly-level attributes store the strings given to their constructors, and each may be applied
 * to one assembly many times. The method, property and parameter attributes have no members, so
 * only their presence matters. The NotNull and CanBeNull marks are annotations: the constructors
 * store whatever they receive without checks.
 */
using System;

namespace ELREVEX.Infrastructure.Annotations {
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorInjectionAttribute : Attribute {
    public RazorInjectionAttribute([NotNull] string type, [NotNull] string fieldName) {
      this.Type = type;
      this.FieldName = fieldName;
    }

    [NotNull]
    public string Type { get; private set; }

    [NotNull]
    public string FieldName { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorDirectiveAttribute : Attribute {
    public RazorDirectiveAttribute([NotNull] string directive) {
      this.Directive = directive;
    }

    [NotNull]
    public string Directive { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorPageBaseTypeAttribute : Attribute {
    public RazorPageBaseTypeAttribute([NotNull] string baseType) {
      this.BaseType = baseType;
    }

    /// <summary>
    /// PageName stays null when the one-argument constructor is used, matching its CanBeNull mark.
    /// </summary>
    public RazorPageBaseTypeAttribute([NotNull] string baseType, string pageName) {
      this.BaseType = baseType;
      this.PageName = pageName;
    }

    [NotNull]
    public string BaseType { get; private set; }

    [CanBeNull]
    public string PageName { get; private set; }
  }

  /// <summary>
  /// Marker attribute with no data; only its presence on a method counts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorHelperCommonAttribute : Attribute {
    public RazorHelperCommonAttribute() {
    }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class RazorLayoutAttribute : Attribute {
    public RazorLayoutAttribute() {
    }
  }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteLiteralMethodAttribute : Attribute {
    public RazorWriteLiteralMethodAttribute() {
    }
  }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteMethodAttribute : Attribute {
    public RazorWriteMethodAttribute() {
    }
  }

  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : Attribute {
    public RazorWriteMethodParameterAttribute() {
    }
  }
}
