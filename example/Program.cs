using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

// Plays the late-bound COM client: creates the class whose ProgId is the first argument, calls the
// interface method named by the second with the remaining arguments converted to its parameter
// types, and prints the text that comes back ("" on success).
static class Program
{
    static int Main(string[] args)
    {
        Type type = new[] { typeof(AllaNo.AllaNo), typeof(BrisaVo.BrisaVo) }
            .SingleOrDefault(t => args.Length > 0 && ((ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute))).Value == args[0]);
        MethodInfo method = type?.GetInterfaces().Select(i => i.GetMethod(args.Length > 1 ? args[1] : "")).SingleOrDefault(m => m != null);
        ParameterInfo[] parameters = method?.GetParameters();
        if (parameters == null || parameters.Length != args.Length - 2)
        {
            Console.Error.WriteLine("usage: Example.exe AllaNo|BrisaVo <method> <arguments in the method's order>"
                + (parameters == null ? "" : ": " + string.Join(", ", parameters.Select(p => p.ParameterType.Name + " " + p.Name))));
            return 2;
        }
        object[] values = parameters.Select((p, i) => Convert.ChangeType(args[i + 2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        Console.WriteLine("\"" + method.Invoke(Activator.CreateInstance(type), values) + "\"");
        return 0;
    }
}
