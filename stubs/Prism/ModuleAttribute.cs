// Stand-in for Prism's ModuleAttribute (Prism.Modularity): names a module class and how it is
// initialised.
namespace Prism.Modularity
{
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
   public sealed class ModuleAttribute : Attribute
   {
      public string ModuleName { get; set; }
      public bool OnDemand { get; set; }
   }
}
