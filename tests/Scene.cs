using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One scene of the example host in this process, its output captured.</summary>
public sealed class Scene : IDisposable
{
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    /// <summary>Starts fresh with the given users (the first is the main user).</summary>
    public Scene(string scene, params string[] users)
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        var container = new UserContainer();
        for (int i = 0; i < users.Length; i++) container.Users.Add(new User { name = users[i], idTag = i, main = i == 0 });
        if (users.Length > 0) container.Save();
        Console.SetOut(log);
        Scenes.Boot(scene);
        Engine.Frame();
    }

    public string Log { get { return log.ToString(); } }
    public void Do(string command) { Program.Execute(command); }
    public void Run(float seconds) { Program.Run(seconds); }
    public GameObject Find(string path) { return Program.Find(path); }
    public T Get<T>(string path) { return Program.Find(path).GetComponent<T>(); }

    /// <summary>Runs frames until the condition holds, at most a while.</summary>
    public bool Until(Func<bool> condition, float seconds = 5)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < end) Run(0.02f);
        return condition();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Engine.Reset();
    }
}
