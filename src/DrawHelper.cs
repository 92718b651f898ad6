/*
 * Collects debug drawing requests from static calls and renders them from a camera's post-render
 * and GUI callbacks. Each frame OnPostRender activates the debug material, clears the queued text,
 * lets every DebugRenderObj draw, then flushes the queued 2D lines and triangles in a 0..1
 * orthographic space. OnGUI then draws the queued text. The 3D helpers draw immediately with GL,
 * so they only show up when called during that render pass. The 2D and text helpers only append to
 * shared static lists. Because text is cleared at the start of post-render, text queued earlier in
 * the same frame is discarded.
 */
using UnityEngine;
using System.Collections.Generic;

//Utility class for drawing
public class DrawHelper : MonoBehaviour {
	/// <summary>
	/// Shared by every instance and static caller. The two 2D geometry lists are emptied at the end
	/// of Draw2D, and the two text lists at the start of StartDebugRender.
	/// </summary>
	private static List<Line2DDesc> listLines2D = new List<Line2DDesc>();
	private static List<Tri2DDesc> listTris2D = new List<Tri2DDesc>();
	private static List<TextDesc> listTextDescs = new List<TextDesc>();
	/// <summary>
	/// Unpositioned lines that DrawText joins with newlines into one label.
	/// </summary>
	private static List<string> textLines = new List<string>();

	//Constants for drawing functions
	public const float HorizontalMargin = 5.0f;
	public const float VerticalMargin = 5.0f;
	public const int NumStepsForCircle = 12; 
	public const float BarMargin = 0.05f;
	public const float Epsilon = 0.0001f;
	
	/// <summary>
	/// Copied into defArrowSize by StartDebugRender. It is a fraction of the arrow's length, not an
	/// absolute size.
	/// </summary>
	public float defaultArrowSize = 0.2f;
	public Material debugMat;
	static Material mat;
	/// <summary>
	/// Zero until the first StartDebugRender, so default-size arrows drawn before then get a
	/// zero-size head.
	/// </summary>
	static float defArrowSize;
	
	public struct Line2DDesc {
		public Vector3 p0;
		public Vector3 p1;
		public Color col;
		
		/// <summary>
		/// Points get a z of zero, placing them on the plane that GL.LoadOrtho draws in.
		/// </summary>
		public Line2DDesc(Vector2 start, Vector2 end, Color color) {
			p0 = new Vector3(start.x, start.y, 0.0f);
			p1 = new Vector3(end.x, end.y, 0.0f);
			col = color;
		}
	}
	
	public struct Tri2DDesc {
		public Vector3 p0;
		public Vector3 p1;
		public Vector3 p2;
		public Color col;
		
		public Tri2DDesc(Vector2 p0, Vector2 p1, Vector2 p2, Color color) {
			this.p0 = (Vector3)p0;
			this.p1 = (Vector3)p1;
			this.p2 = (Vector3)p2;
			col = color;
		}
	}
	
	/// <summary>
	/// Screen-pixel label for OnGUI, drawn in a fixed 500 by 50 box.
	/// </summary>
	public struct TextDesc {
		public const int width = 500;
		public const int height = 50;
		
		public int x;
		public int y;
		public string text;
		public Color col;
		
		public TextDesc(Vector2 pos, string text, Color c) {
			// Converts screen fractions with y up into GUI pixels with y down. On an 800x600
			// screen, (0.5, 0.25) becomes x 400, y 450.
			x = (int)(pos.x*Screen.width);
			y = (int)((1.0f-pos.y)*Screen.height);
			this.text = text;
			col = c;
		}

		public TextDesc(int x, int y, string text, Color c) {
			this.x = x;
			this.y = y;
			this.text = text;
			col = c;
		}
	}
	
	/// <summary>
	/// Unity calls this only on a script attached to a camera, after that camera renders.
	/// </summary>
	void OnPostRender() {
        StartDebugRender();
        // Searches the scene every frame, so newly added DebugRenderObj components are picked up
        // without any registration.
        foreach (System.Object i in FindObjectsOfType(typeof(DebugRenderObj)))
        {
            DebugRenderObj behav = i as DebugRenderObj;
            if (behav != null)
            {
                behav.DebugRender();
            }
        }
		
		//Draw text of the helper class
		Draw2D();
	}
	
	/// <summary>
	/// OnGUI can run several times per frame. Nothing is cleared here, so each call redraws the
	/// same text until the next post-render.
	/// </summary>
	void OnGUI() {
		DrawText();
	}
	
	void StartDebugRender() {
		mat = debugMat;
		mat.SetPass(0);
		defArrowSize = defaultArrowSize;
		listTextDescs.Clear();
		textLines.Clear();
	}
	
	void Draw2D() {
		GL.PushMatrix();
		// LoadOrtho maps x and y from 0 to 1 across the screen with y up, which is why the 2D
		// helpers take screen fractions.
		GL.LoadOrtho();
		GL.Begin(GL.LINES);
		
		foreach(Line2DDesc l in listLines2D) {
			GL.Color(l.col);
			GL.Vertex(l.p0);
			GL.Vertex(l.p1);
		}
		GL.End();
		
		GL.Begin(GL.TRIANGLES);
		foreach(Tri2DDesc t in listTris2D) {
			GL.Color(t.col);
			GL.Vertex(t.p0);
			GL.Vertex(t.p1);
			GL.Vertex(t.p2);
		}
		GL.End();
		
		// Cleared after drawing, so each 2D shape must be requested again every frame to stay
		// visible.
		listLines2D.Clear();
		listTris2D.Clear();
		
		GL.PopMatrix();
	}
	
	void DrawText() {
		//Draw lines
		string allText = string.Empty;
		foreach(string line in textLines) {
			allText += line + "\n";
		}
		// Spans the screen inside 5-pixel margins, and is skipped when no lines were queued.
		if (allText.Length > 0) {
			GUI.Label(new Rect(HorizontalMargin, VerticalMargin, Screen.width - 2*HorizontalMargin, Screen.height - 2.0f*VerticalMargin),
			          allText);
		}
		
		//Draw text desc
		GUIStyle style = new GUIStyle();
		foreach(TextDesc t in listTextDescs) {
			style.normal.textColor = t.col;
			GUI.Label(new Rect(t.x, t.y, TextDesc.width, TextDesc.height), 
			          t.text, style);
		}	
	}
	
	//Static functions for drawing
	//With 3D objects
	//Lines
	public static void DrawLine(Vector3 p0, Vector3 p1, Color c) {
		// Draws at once with whatever material pass is current, so it belongs inside DebugRender,
		// after StartDebugRender has set the debug material.
		GL.PushMatrix();
		GL.Begin(GL.LINES);
		GL.Color(c);
		GL.Vertex(p0);
		GL.Vertex(p1);
		GL.End();
		GL.PopMatrix();
	}
	
	//Triangles
	public static void DrawTriangle(Vector3 p0, Vector3 p1, Vector3 p2, Color c) {
		GL.PushMatrix();
		GL.Begin(GL.TRIANGLES);
		GL.Color(c);
		GL.Vertex(p0);
		GL.Vertex(p1);
		GL.Vertex(p2);
		GL.End();
		GL.PopMatrix();
	}
	
	//Quad - only outline, no fill
	public static void DrawQuad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Color c) {
		GL.PushMatrix();
		// Four separate segments that share corners and close the outline back at p0.
		GL.Begin(GL.LINES);
		GL.Color(c);
		GL.Vertex(p0);
		GL.Vertex(p1);
		GL.Vertex(p1);
		GL.Vertex(p2);
		GL.Vertex(p2);
		GL.Vertex(p3);
		GL.Vertex(p3);
		GL.Vertex(p0);
		GL.End();
		GL.PopMatrix();
	}
	
	//Quad - fill (ordering of vertices as if filling with triangles)
	public static void FillQuad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Color c) {
		GL.PushMatrix();
		// A strip forms triangles (p0,p1,p2) and (p1,p2,p3), so p0 and p3 must be opposite
		// corners. FillQuad2D instead takes corners in perimeter order.
		GL.Begin(GL.TRIANGLE_STRIP);
		GL.Color(c);
		GL.Vertex(p0);
		GL.Vertex(p1);
		GL.Vertex(p2);
		GL.Vertex(p3);
		GL.End();
		GL.PopMatrix();
	}
	
	//Arrow: draws a simple arrow between two points
	public static void DrawArrow(Vector3 orig, Vector3 dest, Color c) {
		DrawArrow(orig, dest, c, defArrowSize);
	}
	
	public static void DrawArrow(Vector3 orig, Vector3 dest, Color c, float arrowSize) {
		//At least distance required to draw arrow
		if (Vector3.SqrMagnitude(dest - orig) < Epsilon) {return;}
		
		Vector3 dir = dest - orig;
		float mag = dir.magnitude;
		dir = dir * (1.0f / mag);
		
		//Pick any perpendicular vector
		Vector3 auxVec1;
		Vector3 auxVec2 = new Vector3(0.0f, 1.0f, 0.0f);
		// When dir lies within a tiny angle of ±Y, its cross product with Y would vanish, so X and
		// Z are used directly as perpendiculars instead.
		if (1.0f-Mathf.Abs(Vector3.Dot(dir, auxVec2)) > Epsilon) {
			auxVec1 = Vector3.Cross(dir, auxVec2);
			auxVec1.Normalize();
			// For example, dir (1,0,0) gives auxVec1 (0,0,1) and then auxVec2 (0,-1,0).
			auxVec2 = Vector3.Cross(dir, auxVec1);
			auxVec2.Normalize();
		}
		else { //Too much alignment; pick another vector for pick one
			auxVec2 = new Vector3(0.0f, 0.0f, 1.0f);
			auxVec1 = new Vector3(1.0f, 0.0f, 0.0f);
		}
		
		// Head length scales with arrow length. With orig at the origin, dest (10,0,0) and
		// arrowSize 0.2, size is 2, the half-width is 1 and the head base is at (8,0,0).
		float size = arrowSize * mag;
		float auxSize = 0.5f * size;
		
		Vector3 preDest = dest - size * dir;
		
		Vector3 p0 = preDest - auxSize * auxVec2;
		Vector3 p1 = preDest + auxSize * auxVec2;
		
		Vector3 p3 = preDest - auxSize * auxVec1;
		Vector3 p4 = preDest + auxSize * auxVec1;
		
		DrawLine(orig, dest, c);
		// Two triangles in perpendicular planes, so the head still shows when one of them is seen
		// edge-on.
		DrawTriangle(p0, p1, dest, c);
		DrawTriangle(p3, p4, dest, c);
	}
	
	//Debug circle: start and end point are the same
	public static void DrawCircle(Vector3 center, Vector3 normal, float radius, Color c) {
		DrawCircle(center, normal, radius, c, NumStepsForCircle);
	}
	
	public static void DrawCircle(Vector3 center, Vector3 normal, float radius, Color c, int numSteps) {
		Vector3 vec;
		// When the normal lies along X, it is crossed with Y instead of X.
		if (Mathf.Abs(normal.y) > 1E-5f || Mathf.Abs(normal.z) > 1E-5f) {
			vec = new Vector3(1.0f, 0.0f, 0.0f);
		}
		else {
			vec = new Vector3(0.0f, 1.0f, 0.0f);
		}
		
		//Compute two vectors
		Vector3 auxVec = Vector3.Cross(normal, vec).normalized;
		// Completes a basis with auxVec in the plane perpendicular to normal. The normal's length
		// doesn't matter because both axes are normalized.
		vec = Vector3.Cross(normal, auxVec).normalized;
		
		float alpha = 0.0f;
		// With numSteps of zero nothing is drawn, because the loop never runs.
		float auxAlpha = (2.0f * Mathf.PI)/numSteps;
		Vector3 start = center + radius*vec;
		// The angle advances before each point, so the last point lands at 2π and meets the start
		// again.
		for(int i=0; i<numSteps; ++i) {
			alpha += auxAlpha;
			float auxRadius = radius * Mathf.Cos(alpha);
			float auxRadius2 = radius * Mathf.Sin(alpha);
			
			Vector3 end = center + auxRadius * vec + auxRadius2 * auxVec;
			DrawLine(start, end, c);
			start = end;
		}
	}
	
	//In 2D
	//Lines
	public static void DrawLine2D(Vector2 p0, Vector2 p1, Color col) {
		// Only queued here. It is drawn in Draw2D during the next post-render, in 0..1 screen
		// fractions.
		listLines2D.Add(new Line2DDesc(p0, p1, col));
	}
	
	//Quad - only outline, no fill
	public static void DrawQuad2D(float left, float top, float right, float bottom, Color c) {
		DrawQuad2D(new Vector2(left, top), new Vector2(right, bottom), c);
	}
	
	public static void DrawQuad2D(Vector2 topLeft, Vector2 botRight, Color c) {
		Vector2 p0 = topLeft;
		Vector2 p1 = new Vector2(botRight.x, topLeft.y);
		Vector2 p2 = botRight;
		Vector2 p3 = new Vector2(topLeft.x, botRight.y); 
		DrawQuad2D(p0, p1, p2, p3, c);
	}
	
	public static void DrawQuad2D(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, Color c) {
		DrawLine2D(p0, p1, c);
		DrawLine2D(p1, p2, c);
		DrawLine2D(p2, p3, c);
		DrawLine2D(p3, p0, c);
	}
	
	//Debug circle: start and end point are the same
	public static void DrawCircle2D(Vector2 center, float radius, Color c) {
		DrawEllipse2D(center, radius, radius, c, NumStepsForCircle);
	}
	
	public static void DrawCircle2D(Vector2 center, float radius, Color c, int steps) {
		DrawEllipse2D(center, radius, radius, c, steps);
	}
	
	public static void DrawEllipse2D(Vector2 center, float radiusX, float radiusY, Color c) {
		DrawEllipse2D(center, radiusX, radiusY, c, NumStepsForCircle);
	}
	
	public static void DrawEllipse2D(Vector2 center, float radiusX, float radiusY, Color c, int steps) {
		float alpha = (2.0f * Mathf.PI)/steps;
		// Scales the x radius by height/width so both radii cover equal pixels. On 1920x1080 a
		// radius of 0.1 gives radiusX 0.05625: 108 pixels wide, matching 0.1 of the height, which
		// is 108 pixels tall.
		float horizScale = ((float)Screen.height/Screen.width);
		//Scale radius x, so that it's considered an ellipse instead of circle
		radiusX *= horizScale;
		float auxAlpha = 0.0f;
		float x = radiusX*Mathf.Cos(auxAlpha);
		float y = radiusY*Mathf.Sin(auxAlpha);
		Vector2 start = new Vector2(center.x + x, center.y + y);
		for(int i=0; i<steps; ++i) {
			auxAlpha += alpha;
			x = radiusX*Mathf.Cos(auxAlpha);
			y = radiusY*Mathf.Sin(auxAlpha);
			Vector2 end = new Vector2(center.x + x, center.y + y);
			DrawLine2D(start, end, c);
			start = end;
		}
	}
	
	//Fill - HUD stuff: simpler, faster and should suffice
	public static void FillTri2D(Vector2 p0, Vector2 p1, Vector2 p2, Color col) {
		listTris2D.Add(new Tri2DDesc(p0, p1, p2, col));
	}
	
	//Quad - fill (ordering of vertices as if filling with triangles)
	public static void FillQuad2D(float left, float top, float right, float bottom, Color col) {
		FillQuad2D(new Vector2(left, top), new Vector2(right, bottom), col);
	}
	
	public static void FillQuad2D(Vector2 topLeft, Vector2 botRight, Color col) {
		Vector2 p0 = topLeft;
		Vector2 p1 = new Vector2(botRight.x, topLeft.y);
		Vector2 p2 = botRight;
		Vector2 p3 = new Vector2(topLeft.x, botRight.y);
		FillQuad2D(p0, p1, p2, p3, col);
	}
	
	public static void FillQuad2D(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, Color col) {
		FillTri2D(p0, p1, p2, col);
		// Splits along the p0–p2 diagonal, so the corners must be given in perimeter order.
		FillTri2D(p0, p2, p3, col);
	}
	
	//Arrow: draws a simple arrow between two points
	public static void DrawArrow2D(Vector2 start, Vector2 end, Color col) {
		DrawArrow2D(start, end, col, defArrowSize);
	}
	
	public static void DrawArrow2D(Vector2 start, Vector2 end, Color col, float arrowSize) {
		Vector2 dir = end - start;
		
		//At least distance required to draw arrow
		if (dir.sqrMagnitude < Epsilon) {return;}
		
		Vector2 auxVec = new Vector2(dir.y, -dir.x);
		auxVec *= 0.25f*arrowSize;
		dir *= arrowSize;
		
		Vector2 p0 = end;
		Vector2 p1 = end - dir + auxVec;
		// Worked example: start (0.1,0.1), end (0.5,0.1) and arrowSize 0.2 give a head 0.08 long,
		// with base corners at (0.42,0.08) and (0.42,0.12).
		Vector2 p2 = end - dir - auxVec;
		
		DrawLine2D(start, end, col);
		FillTri2D(p0, p1, p2, col);
	}
	
	//Functions for drawing graph bars and text - take screen percentage for params
	public static void DrawVerticalFillingBar(Vector2 topLeft, Vector2 botRight, float fraction, Color col) {
		//Draw quad in white
		DrawQuad2D(topLeft, botRight, Color.white);
		
		//Apply small margins
		float width = botRight.x - topLeft.x;
		// Insets 5% of the width on each side, so an outline 0.1 wide leaves a fill 0.09 wide.
		topLeft.x += BarMargin*width;
		botRight.x -= BarMargin*width;
		
		//Move top-left vertex according to height fraction
		topLeft.y = (1.0f - fraction)*botRight.y + fraction*topLeft.y;
		
		//Fill quad
		FillQuad2D(topLeft, botRight, col);
	}
	
	public static void DrawVerticalFillingBar(Vector2 topLeft, Vector2 botRight, float fraction, Color col, string name) {
		// topLeft here is still the caller's value, since the other overload changes only its own
		// copy. The label therefore starts at the outline's left edge, at the bar's bottom height.
		DrawVerticalFillingBar(topLeft, botRight, fraction, col);
		
		//Draw name of variable
		DrawText(name, new Vector2(topLeft.x, botRight.y));
	}
	
	//Drawing for text: with pixels
	public static void DrawTextLine(string line) {
		// These lines are not positioned; they stack in one label at the top-left corner.
		textLines.Add(line);
	}
	
	public static void DrawText(string text, float x, float y) {
		// x and y are screen fractions with y up, converted to pixels by TextDesc.
		listTextDescs.Add(new TextDesc(new Vector2(x, y), text, Color.white));
	}
	
	public static void DrawText(string text, Vector2 pos) {
		listTextDescs.Add(new TextDesc(pos, text, Color.white));
	}
	
	public static void DrawText(string text, float x, float y, Color c) {
		listTextDescs.Add(new TextDesc(new Vector2(x, y), text, c));
	}
	
	public static void DrawText(string text, Vector2 pos, Color c) {
		listTextDescs.Add(new TextDesc(pos, text, c));
	}
}
