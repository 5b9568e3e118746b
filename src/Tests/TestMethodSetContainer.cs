/*
 * Collects test-method owners and indexes their handlers by method name, so a step's stored method
 * name can be resolved to a RunnableTestMethod. Owners arrive either through RegisterTestMethods
 * with explicit name and callback pairs, or through the obsolete reflection path, which picks
 * public methods taking one StepExecutionInput and returning StepExecutionResult. Both paths call
 * AddOwner before AddRunnableTestMethod appends handlers to per-name lists. When several owners
 * use one name, TakeFirstMethod decides which handler a lookup returns.
 */
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Core.Models.Tests;
using System.Reflection;

namespace GALMEZA.TestExecutive.Tests;

public class TestMethodSetContainer
{
    /// <summary>
    /// Owners are deduplicated by HashSet equality, and Count reports owners, not handlers.
    /// </summary>
    private readonly HashSet<ITestMethods> _testMethodSet = [];

    /// <remarks>
    /// GroupBy: the key is <see cref="MethodInfo.Name"/> (case-sensitive match).
    /// <para/>
    /// Dictionary: each list holds every handler that shares that name, in registration order
    /// (for AddTestMethods this is the order produced by GetMethodInfoSet: reflection order, not file order).
    /// </remarks>
    private readonly Dictionary<string, List<RunnableTestMethod>> _runnableTestMethodsDic = new(StringComparer.Ordinal);

    // Accepted overloads for every test method: Func<StepExecutionInput, StepExecutionResult>.
    private const int ExpectedParameterCount = 1;

    private static IEnumerable<MethodInfo> GetMethodInfoSet(ITestMethods owner)
    {
        // GetMethods returns public instance and static methods, inherited ones included, so
        // qualifying base-class methods are indexed too.
        foreach (var method in owner.GetType().GetMethods())
        {
            if (method.ReturnType != typeof(StepExecutionResult)) continue;
            var parameters = method.GetParameters();
            if (parameters.Length == ExpectedParameterCount &&
                parameters[0].ParameterType == typeof(StepExecutionInput))
                yield return method;
        }
    }

    public int Count => _testMethodSet.Count;

    public IEnumerable<ITestMethods> RegisteredTestMethods => _testMethodSet.AsEnumerable();

    public IEnumerable<string> RegisteredMethodNames => _runnableTestMethodsDic.Keys;

    public bool TakeFirstMethod { get; }

    public bool TakeLastMethod => !TakeFirstMethod;

    public TestMethodSetContainer(bool takeFirstMethodMatch = true)
    {
        TakeFirstMethod = takeFirstMethodMatch;
    }

    /// <summary>Legacy convenience constructor. Reflection registration is obsolete.</summary>
    [Obsolete("Use the default constructor and RegisterTestMethods with explicit mappings.")]
    public TestMethodSetContainer(IEnumerable<ITestMethods> initialTestMethodSets) : this(true)
    {
        AddTestMethodsRange(initialTestMethodSets);
    }

    public void LoadProperties(ITestMethodsResources resourcesToLoad)
    {
        ArgumentNullException.ThrowIfNull(resourcesToLoad);
        foreach (var owner in _testMethodSet)
            owner.LoadProperties(resourcesToLoad);
    }

    public void RegisterTestMethods(IExplicitTestMethods owner)
    {
        ArgumentNullException.ThrowIfNull(owner);

        // The sequence is materialized once, so the validation pass and the registration pass see
        // the same items.
        var registrations = (owner.GetTestMethodRegistrations() ??
            throw new ArgumentException("The package returned no registrations.", nameof(owner))).ToArray();
        var names = new HashSet<string>(StringComparer.Ordinal);
        // Every registration is checked before anything is stored, so a null entry or a name
        // repeated within this owner leaves the container unchanged.
        foreach (var registration in registrations)
        {
            if (registration is null)
                throw new ArgumentException("A method registration is null.", nameof(owner));
            if (!names.Add(registration.Name))
                throw new ArgumentException($"Method '{registration.Name}' is registered more than once in the package.", nameof(owner));
        }

        // AddOwner runs first, so an owner that is empty or already added indexes nothing. Names
        // already used by other owners are allowed and append to the existing list.
        AddOwner(owner, registrations.Length);
        foreach (var registration in registrations)
            AddRunnableTestMethod(registration.Name, new RunnableTestMethod(owner, registration.Callback));
    }

    [Obsolete("Reflection discovery is legacy. Use RegisterTestMethods with IExplicitTestMethods.")]
    public void AddTestMethodsRange(IEnumerable<ITestMethods> testMethodSet)
    {
        ArgumentNullException.ThrowIfNull(testMethodSet);

        var methods = testMethodSet.ToArray();
        // The whole array is checked first, so a null item aborts before any owner is added.
        if (methods.Any(owner => owner is null))
            throw new ArgumentException("At least one test method set is null.", nameof(testMethodSet));

        foreach (var item in methods)
            AddTestMethods(item);
    }

    [Obsolete("Reflection discovery is legacy. Use RegisterTestMethods with IExplicitTestMethods.")]
    public void AddTestMethods(ITestMethods testMethods)
    {
        ArgumentNullException.ThrowIfNull(testMethods);

        var methods = GetMethodInfoSet(testMethods).ToArray();

        // A type with no qualifying method throws here, before any of its handlers is indexed.
        AddOwner(testMethods, methods.Length);

        foreach (MethodInfo method in methods)
        {
            AddRunnableTestMethod(method.Name, new RunnableTestMethod(method, testMethods));
        }
    }

    /// <param name="methodName">Exact method name as stored in the database (case-sensitive).</param>
    /// <param name="runnableTestMethod">
    /// The resolved handler when the return value is <see langword="true"/>; otherwise <see langword="null"/>.
    /// </param>
    /// <returns>
    /// <see langword="true"/> when at least one handler with that name is registered; otherwise <see langword="false"/>.
    /// </returns>
    public bool TryGetRunnableTestMethod(string methodName, out RunnableTestMethod? runnableTestMethod)
    {
        // Null, empty or whitespace names throw instead of returning false; other names match
        // ordinally and case-sensitively.
        if (string.IsNullOrWhiteSpace(methodName))
            throw new ArgumentException("A database method name is required.", nameof(methodName));

        runnableTestMethod = null;
        if (!_runnableTestMethodsDic.TryGetValue(methodName, out var matches))
            return false;

        // Example: if owners A then B both register "Measure", TakeFirstMethod true returns A's
        // handler and false returns B's. Lists are never empty because a key is created only
        // together with its first handler.
        runnableTestMethod = TakeFirstMethod ? matches.First() : matches.Last();
        return true;
    }

    private void AddOwner(ITestMethods owner, int methodCount)
    {
        if (methodCount == 0)
            throw new ArgumentException("The package contains no test methods.", nameof(owner));
        if (!_testMethodSet.Add(owner))
            throw new InvalidOperationException("Test method set is already added.");
    }

    private void AddRunnableTestMethod(string name, RunnableTestMethod method)
    {
        // The list is created on first use of a name; later handlers with that name append in call
        // order.
        if (!_runnableTestMethodsDic.TryGetValue(name, out var overloads))
        {
            overloads = [];
            _runnableTestMethodsDic.Add(name, overloads);
        }
        overloads.Add(method);
    }
}
