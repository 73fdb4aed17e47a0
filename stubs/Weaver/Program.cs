// Stand-in for Mirror's IL weaver. It does the one thing src/ relies on: in a [Command] method whose last parameter is
// a NetworkConnectionToClient, a null argument becomes NetworkServer.localConnection (the sender, in a host).
// A second run changes nothing.
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

string path = args[0];
bool symbols = File.Exists(Path.ChangeExtension(path, ".pdb")), changed = false;
using (var module = ModuleDefinition.ReadModule(path, new ReaderParameters { ReadWrite = true, ReadSymbols = symbols }))
{
    foreach (var method in module.Types.SelectMany(t => t.Methods).Where(m => m.HasBody))
    {
        var conn = method.Parameters.LastOrDefault();
        var body = method.Body.Instructions;
        if (conn?.ParameterType.FullName != "Mirror.NetworkConnectionToClient"
            || !method.CustomAttributes.Any(a => a.AttributeType.FullName == "Mirror.CommandAttribute")
            || body.Count > 2 && body[2].Operand is FieldReference { Name: "localConnection" })
            continue;
        var server = new TypeReference("Mirror", "NetworkServer", module, conn.ParameterType.Scope);
        method.Body.SimplifyMacros();
        var il = method.Body.GetILProcessor();
        var first = body[0];
        il.InsertBefore(first, il.Create(OpCodes.Ldarg, conn));
        il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
        il.InsertBefore(first, il.Create(OpCodes.Ldsfld, new FieldReference("localConnection", conn.ParameterType, server)));
        il.InsertBefore(first, il.Create(OpCodes.Starg, conn));
        method.Body.OptimizeMacros();
        changed = true;
    }
    if (changed) module.Write(new WriterParameters { WriteSymbols = symbols });
}
System.Console.WriteLine(changed ? $"Weaver: {path} woven" : $"Weaver: {path} unchanged");
