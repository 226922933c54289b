using System.Reflection;

namespace ELREVEX.Tests.Communication;

/// <summary>
/// A stand-in for any interface the code under test is given (models, proxies): it records every
/// call, keeps property values set on it or given in advance, and answers methods from
/// <see cref="Answers"/>; anything else returns the type's default.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    public List<(string Name, object[] Args)> Calls { get; } = new();
    public Dictionary<string, object> Values { get; } = new();
    public Dictionary<string, Func<object[], object>> Answers { get; } = new();

    public static Fake<T> Create()
    {
        var proxy = DispatchProxy.Create<T, Fake<T>>();
        return (Fake<T>)(object)proxy;
    }

    public T Object => (T)(object)this;

    public Fake<T> With(string property, object value)
    {
        Values[property] = value;
        return this;
    }

    public Fake<T> On(string method, Func<object[], object> answer)
    {
        Answers[method] = answer;
        return this;
    }

    public IEnumerable<object[]> CallsTo(string name) => Calls.Where(c => c.Name == name).Select(c => c.Args);

    protected override object Invoke(MethodInfo method, object[] args)
    {
        lock (Calls)
            Calls.Add((method.Name, args));
        if (Answers.TryGetValue(method.Name, out var answer))
            return answer(args);
        if (method.Name.StartsWith("set_") && args.Length == 1)
        {
            Values[method.Name[4..]] = args[0];
            return null;
        }
        if (method.Name.StartsWith("get_") && Values.TryGetValue(method.Name[4..], out var value))
            return value;
        var type = method.ReturnType;
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
