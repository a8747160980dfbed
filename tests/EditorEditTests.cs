using System.Globalization;
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class EditorEditTests : EngineFixture
{
    private const float H = EditorPrefabs.TrackHeight;
    private readonly StringWriter m_output = new StringWriter();
    private readonly ITestOutputHelper m_log;

    public EditorEditTests(ITestOutputHelper log)
    {
        m_log = log;
        Application.SetStreamingAssetsPath(TrackPrefabs.StreamingAssetsPath);
        InputSetup.Configure(0);
        Input.SetMousePosition(new Vector3(640, 360, 0));
        Scenes.Load("main");
    }

    private void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            HostConsole.Execute(line, m_output);
        }
    }

    private static TrackEditor Editor
    {
        get { return Object.FindObjectOfType<TrackEditor>(); }
    }

    private static TrackEditorSpline Spline
    {
        get { return Object.FindObjectOfType<TrackEditorSpline>(); }
    }

    private string ScreenOf(Vector3 world)
    {
        Vector3 s = Editor.CurrentCamera.Camera.WorldToScreenPoint(world);
        return s.x.ToString("0", CultureInfo.InvariantCulture) + " " + s.y.ToString("0", CultureInfo.InvariantCulture);
    }

    private void Settle()
    {
        for (int i = 0; i < 90 && (Editor.CurrentCamera.IsTransitionning || Editor.CurrentTool == null || Editor.CurrentTool.Suspended); ++i)
        {
            EngineLoop.Step();
        }
        EngineLoop.Step();
    }

    private void ClickAt(Vector3 world)
    {
        Run("mouse " + ScreenOf(world), "press TrackEditorSelect mouse");
        Settle();
    }

    [Fact]
    public void Explore()
    {
        Run("wait 1", "click Create", "wait 1");
        Settle();
        foreach (Vector2 p in new[] { new Vector2(50, 86.6f), new Vector2(150, 86.6f), new Vector2(200, 0), new Vector2(150, -86.6f), new Vector2(50, -86.6f), new Vector2(0, 0) })
        {
            m_log.WriteLine("at " + ScreenOf(new Vector3(p.x, H, p.y)));
            ClickAt(new Vector3(p.x, H, p.y));
        }
        Settle();
        Run("screen");
        m_log.WriteLine(m_output.ToString());
        m_log.WriteLine(Editor.CurrentTool + " loop " + Spline.Loop + " curves " + Spline.CurveCount);
        foreach (TrackEditorSelectable p in Spline.ControlPoints)
        {
            m_log.WriteLine(p.name + " " + p.transform.position + " screen " + ScreenOf(p.transform.position));
        }
        m_log.WriteLine(string.Join("\n", Problems));
    }
}
