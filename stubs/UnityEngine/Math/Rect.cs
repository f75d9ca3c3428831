// Stand-in for the game engine's math types (UnityEngine), written for this project so the game's scripts run under plain .NET.
using System.Globalization;

namespace UnityEngine {
	// Stored as xMin, yMin, width, height; setting xMin/yMin keeps the opposite edge, like the engine.
	public struct Rect {
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float x, float y, float width, float height) {
			m_XMin = x;
			m_YMin = y;
			m_Width = width;
			m_Height = height;
		}

		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) {
			return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		}

		public float x { get { return m_XMin; } set { m_XMin = value; } }
		public float y { get { return m_YMin; } set { m_YMin = value; } }
		public float width { get { return m_Width; } set { m_Width = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }

		public float xMin {
			get { return m_XMin; }
			set {
				float oldMax = xMax;
				m_XMin = value;
				m_Width = oldMax - m_XMin;
			}
		}

		public float yMin {
			get { return m_YMin; }
			set {
				float oldMax = yMax;
				m_YMin = value;
				m_Height = oldMax - m_YMin;
			}
		}

		public float xMax {
			get { return m_Width + m_XMin; }
			set { m_Width = value - m_XMin; }
		}

		public float yMax {
			get { return m_Height + m_YMin; }
			set { m_Height = value - m_YMin; }
		}

		public Vector2 position {
			get { return new Vector2(m_XMin, m_YMin); }
			set {
				m_XMin = value.x;
				m_YMin = value.y;
			}
		}

		public Vector2 size {
			get { return new Vector2(m_Width, m_Height); }
			set {
				m_Width = value.x;
				m_Height = value.y;
			}
		}

		public Vector2 center {
			get { return new Vector2(x + m_Width / 2f, y + m_Height / 2f); }
			set {
				m_XMin = value.x - m_Width / 2f;
				m_YMin = value.y - m_Height / 2f;
			}
		}

		public Vector2 min {
			get { return new Vector2(xMin, yMin); }
			set {
				xMin = value.x;
				yMin = value.y;
			}
		}

		public Vector2 max {
			get { return new Vector2(xMax, yMax); }
			set {
				xMax = value.x;
				yMax = value.y;
			}
		}

		// Min edges inside, max edges outside.
		public bool Contains(Vector2 point) {
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		// z is ignored.
		public bool Contains(Vector3 point) {
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Overlaps(Rect other) {
			return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
		}

		public override string ToString() {
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
		}
	}
}
