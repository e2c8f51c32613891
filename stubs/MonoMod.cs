// Stand-in for MonoMod.RuntimeDetour, built on Lib.Harmony: a Hook sends calls of a method to a
// static method whose first parameter is a delegate that runs the original.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour;

public class Hook
{
    static readonly Dictionary<MethodBase, Hook> hooks = new();
    [ThreadStatic] static bool runningOriginal;
    readonly MethodBase from;
    readonly MethodInfo to;

    public Hook(MethodBase from, MethodInfo to)
    {
        this.from = from;
        this.to = to;
        hooks[from] = this;
        new Harmony("MonoMod.RuntimeDetour.Hook").Patch(from, prefix: new HarmonyMethod(typeof(Hook).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
    }

    static bool Prefix(object __instance, object[] __args, MethodBase __originalMethod)
    {
        if (runningOriginal) { runningOriginal = false; return true; }
        var hook = hooks[__originalMethod];
        var self = hook.from.IsStatic ? new object[0] : new[] { __instance };
        hook.to.Invoke(null, self.Prepend(hook.Original()).Concat(__args).ToArray());
        return false;
    }

    // A delegate of the type that the hook's first parameter names, calling the original.
    Delegate Original()
    {
        var type = to.GetParameters()[0].ParameterType;
        var parameters = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
        Func<object[], object> call = args =>
        {
            runningOriginal = true;
            return from.Invoke(from.IsStatic ? null : args[0], from.IsStatic ? args : args.Skip(1).ToArray());
        };
        var array = Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))));
        return Expression.Lambda(type, Expression.Invoke(Expression.Constant(call), array), parameters).Compile();
    }
}
