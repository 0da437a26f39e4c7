// Stand-in for LunarBind (see Attributes.cs): documentation of the bindings as a tree of items,
// one table for each part of a dotted path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LunarBind.Documentation
{
    public enum DocItemType { None, Function, InstanceObject, Enum, StaticType, Table }

    public class DocItem
    {
        public DocItemType ItemType;
        public string Name;
        public string CopyString;
        public string DefinitionString;
        public string DocumentationString;
        public Type DeclaringType;
        public List<DocItem> SubDocs = new List<DocItem>();
    }

    public static class BindingDocumentation
    {
        public static DocItem CreateDocumentation() => Create(GlobalScriptBindings.Bindings);

        public static DocItem CreateDocumentation(ScriptBindings bindings) => Create(bindings.Bindings);

        private static DocItem Create(List<Binding> bindings)
        {
            var root = new DocItem { ItemType = DocItemType.Table, Name = "" };
            foreach (var binding in bindings)
            {
                var parts = binding.Path.Split('.');
                var table = root;
                foreach (var part in parts.Take(parts.Length - 1))
                {
                    var next = table.SubDocs.FirstOrDefault(d => d.ItemType == DocItemType.Table && d.Name == part);
                    if (next == null)
                        table.SubDocs.Add(next = new DocItem { ItemType = DocItemType.Table, Name = part });
                    table = next;
                }
                table.SubDocs.Add(Describe(binding, parts.Last()));
            }
            return root;
        }

        private static DocItem Describe(Binding binding, string name)
        {
            switch (binding.Target)
            {
                case MethodInfo method:
                    var parameters = method.GetParameters();
                    return new DocItem
                    {
                        ItemType = DocItemType.Function,
                        Name = name,
                        CopyString = $"{binding.Path}({string.Join(", ", parameters.Select(p => p.Name))})",
                        DefinitionString = $"{method.ReturnType.Name} {binding.Path}({string.Join(", ", parameters.Select(p => p.ParameterType.Name + " " + p.Name))})",
                        DocumentationString = method.GetCustomAttribute<LunarBindDocumentationAttribute>()?.Data ?? "",
                        DeclaringType = method.DeclaringType,
                    };
                case Type enumType when enumType.IsEnum:
                    return new DocItem { ItemType = DocItemType.Enum, Name = name, CopyString = binding.Path, DeclaringType = enumType };
                default:
                    return new DocItem
                    {
                        ItemType = DocItemType.InstanceObject,
                        Name = name,
                        CopyString = binding.Path,
                        DefinitionString = $"{binding.Target?.GetType().Name} {binding.Path} = {binding.Target}",
                        DocumentationString = "",
                        DeclaringType = binding.Target?.GetType(),
                    };
            }
        }
    }
}
