/*
 * Keeps named counters in a shared static list ordered by addListPriority, refreshes their shown
 * values in windows of about UpdateTime seconds, and draws them with renderer statistics as a text
 * overlay. Each Counter adds itself to the list when constructed, and the static constructor
 * creates the frame-time tracker with priority -10000. Start and End on that tracker count frames
 * and, once a window has passed, make every counter move its accumulated value into lastValue and
 * reset. DoRenderUI only reads those last values, so what it shows trails the live totals by one
 * window.
 */
using System.Collections.Generic;
using Engine;
using Engine.MathEx;
using Engine.Utils;
using Engine.Renderer;

namespace Engine
{
	public static class PerfomanceCounter
	{
		/// <summary>
		/// Window length in the same units as EngineApp.Instance.Time; values shown on screen
		/// change at most once per window.
		/// </summary>
		public const float UpdateTime = 0.2f;

		static List<Counter> list = new List<Counter>();
		/// <summary>
		/// Time at which counters were last refreshed; it marks the start of the current window.
		/// </summary>
		static float viewLastTime = 0;
		/// <summary>
		/// Number of Start calls on the frame tracker in the current window; TimeCounter.Update
		/// divides by it, so time counters show an average per call rather than a window total.
		/// </summary>
		static int timeCounterCalls = 0;

		public delegate void AdditionTextDelegate( List<string> strings );
		/// <summary>
		/// Handlers may append lines to the info panel after the light count and before the GUI
		/// renderer lines.
		/// </summary>
		public static event AdditionTextDelegate AdditionText;

		static PerfomanceCounter()
		{
			// The Counter constructor adds the new tracker to the list, which is the only place
			// this instance is kept.
			new FrameTimeTracker();
		}

		public class Counter
		{
			string name;

			ColorValue color;
			float addListPriority;
			bool innerCounter;

			/// <summary>
			/// Collects values during the current window, while lastValue keeps the result of the
			/// previous window for display.
			/// </summary>
			internal float currentValue;
			internal float lastValue;

			public Counter( string name, bool innerCounter, ColorValue color, float addListPriority )
			{
				this.name = name;
				this.color = color;
				this.addListPriority = addListPriority;
				this.innerCounter = innerCounter;

				// The whole list is re-sorted on every construction with a comparer that orders by
				// addListPriority.
				list.Add( this );
				ListUtils.SelectionSort( list, delegate( Counter a, Counter b )
				{
					if( a.addListPriority < b.addListPriority )
						return -1;
					if( a.addListPriority > b.addListPriority )
						return 1;
					return 0;
				} );
			}

			public string Name
			{
				get { return name; }
			}

			public ColorValue Color
			{
				get { return color; }
				set { color = value; }
			}

			public float CalculatingValue
			{
				get { return currentValue; }
				set { currentValue = value; }
			}

			public bool InnerCounter
			{
				get { return innerCounter; }
				set { innerCounter = value; }
			}

			protected internal virtual void Update()
			{
				// The base counter shows the raw sum collected over the window.
				lastValue = currentValue;
				currentValue = 0;
			}

			protected internal virtual void GetShowValues( out string value1, out string value2 )
			{
				value1 = lastValue.ToString();
				value2 = "";
			}
		}

		class FrameTimeTracker : TimeCounter
		{
			public FrameTimeTracker()
				: base( StringTransforms.DecodeBase64Unicode( "VABvAHQAYQBsAA==" ), false, new ColorValue( 1, 0, 0 ), -10000 )
			{
			}


			public override void Start()
			{
				base.Start();
				// Each call counts as one frame for the averages of every TimeCounter.
				timeCounterCalls++;
			}

			public override void End()
			{
				base.End();

				float time = EngineApp.Instance.Time;
				// If the clock goes backwards, the window is restarted from zero rather than
				// waiting for time to catch up.
				if( time < viewLastTime )
					viewLastTime = 0;

				// For example, with viewLastTime 0.85, End at 1.0 gives 0.15 and changes nothing,
				// while End at 1.05 gives 0.20 and refreshes.
				if( time - viewLastTime >= UpdateTime )
				{
					viewLastTime = time;

					//update values
					foreach( Counter counter in list )
						counter.Update();
					// Reset only after all counters have divided by this window's call count.
					timeCounterCalls = 0;
				}
			}
		}

		public class TimeCounter : Counter
		{
			float startTime;

			public TimeCounter( string name, bool innerCounter, ColorValue color, float addListPriority )
				: base( name, innerCounter, color, addListPriority )
			{
			}

			public virtual void Start()
			{
				startTime = EngineApp.Instance.Time;
			}

			public virtual void End()
			{
				// Adds elapsed time since Start, so several Start/End pairs in one window sum up.
				currentValue += EngineApp.Instance.Time - startTime;
			}

			protected internal override void Update()
			{
				// For example, 12 frames totalling 0.2 seconds in a window give a lastValue of
				// about 0.0167.
				lastValue = currentValue / timeCounterCalls;
				currentValue = 0;
			}

			protected internal override void GetShowValues( out string value1, out string value2 )
			{
				// value1 is the average scaled by 1000 and value2 is its reciprocal, the
				// per-second rate.
				value1 = string.Format( StringTransforms.DecodeBase64Unicode( "ewAwAH0AIABtAHMA" ), ( lastValue * 1000 ).ToString( StringTransforms.DecodeBase64Unicode( "RgAyAA==" ) ) );
				value2 = string.Format( StringTransforms.DecodeBase64Unicode( "ewAwAH0AIABmAHAAcwA=" ), ( 1.0f / lastValue ).ToString( StringTransforms.DecodeBase64Unicode( "RgAxAA==" ) ) );
			}
		}

		static Font viewFont;
		static Vec2 shadowOffset = new Vec2( 0.001f, 0.00133f );


		/// <summary>
		/// Draws name, value1 and value2 at x 0.35, 0.5 and 0.65, each first in black shifted by
		/// shadowOffset, then in the counter color.
		/// </summary>
		static void DoRenderInfo( GuiRenderer renderer, float position, string name, string value1,
			string value2, ColorValue color, bool innerCounter )
		{
			Font font = renderer.DefaultFont;
			if( innerCounter )
			{
				// Loaded once at three quarters of the default font height and then shared by all
				// inner counters.
				if( viewFont == null )
					viewFont = FontManager.Instance.LoadFont( renderer.DefaultFont.Name, renderer.DefaultFont.Height * .75f );
				font = viewFont;
			}

			renderer.AddText( font, name, new Vec2( .35f, position ) + shadowOffset, HorizontalAlign.Center, VerticalAlign.Top, new ColorValue( 0, 0, 0 ) );
			renderer.AddText( font, name, new Vec2( .35f, position ), HorizontalAlign.Center, VerticalAlign.Top, color );

			if( !string.IsNullOrEmpty( value1 ) )
			{
				renderer.AddText( font, value1, new Vec2( .5f, position ) + shadowOffset, HorizontalAlign.Center, VerticalAlign.Top, new ColorValue( 0, 0, 0 ) );
				renderer.AddText( font, value1, new Vec2( .5f, position ), HorizontalAlign.Center, VerticalAlign.Top, color );
			}

			if( !string.IsNullOrEmpty( value2 ) )
			{
				renderer.AddText( font, value2, new Vec2( .65f, position ) + shadowOffset, HorizontalAlign.Center, VerticalAlign.Top, new ColorValue( 0, 0, 0 ) );
				renderer.AddText( font, value2, new Vec2( .65f, position ), HorizontalAlign.Center, VerticalAlign.Top, color );
			}
		}

		public static void DoRenderUI( GuiRenderer renderer )
		{
			//title
			renderer.AddText( StringTransforms.DecodeBase64Unicode( "UABlAHIAZgBvAG0AYQBuAGMAZQAgAGMAbwB1AG4AdABlAHIA" ), new Vec2( .5f, .1f ) + shadowOffset, HorizontalAlign.Center, VerticalAlign.Top, new ColorValue( 0, 0, 0 ) );
			renderer.AddText( StringTransforms.DecodeBase64Unicode( "UABlAHIAZgBvAG0AYQBuAGMAZQAgAGMAbwB1AG4AdABlAHIA" ), new Vec2( .5f, .1f ), HorizontalAlign.Center, VerticalAlign.Top, new ColorValue( 1, 1, 0 ) );

			//all counters
			float position = 0.15f;
			// Ends as total time minus every other non-inner time counter; for example 0.020 minus
			// 0.008 and 0.005 leaves 0.007, shown as 7 ms.
			float otherTime = 0;
			foreach( Counter counter in list )
			{
				// Non-inner rows get an extra gap of 0.3 default font heights above them.
				if( !counter.InnerCounter )
					position += renderer.DefaultFont.Height * 0.3f;

				counter.GetShowValues( out string value1, out string value2 );

				DoRenderInfo( renderer, position, counter.Name, value1, value2, counter.Color, counter.InnerCounter );

				if( !counter.InnerCounter && counter is TimeCounter )
				{
					if( counter == TotalTimeCounter )
						otherTime += counter.lastValue;
					else
						otherTime -= counter.lastValue;
				}

				// Leaves an empty line after the total row.
				if( counter == TotalTimeCounter )
					position += renderer.DefaultFont.Height;

				// Advances by the height of the font the row was drawn with.
				if( counter.InnerCounter && viewFont != null )
					position += viewFont.Height;
				else
					position += renderer.DefaultFont.Height;
			}

			//time not covered by other counters
			position += renderer.DefaultFont.Height;

			string otherTimeText = string.Format( StringTransforms.DecodeBase64Unicode( "ewAwAH0AIABtAHMA" ), ( otherTime * 1000 ).ToString( StringTransforms.DecodeBase64Unicode( "RgAyAA==" ) ) );
			string otherFpsText = string.Format( StringTransforms.DecodeBase64Unicode( "ewAwAH0AIABmAHAAcwA=" ), ( 1.0f / otherTime ).ToString( StringTransforms.DecodeBase64Unicode( "RgAxAA==" ) ) );
			DoRenderInfo( renderer, position, StringTransforms.DecodeBase64Unicode( "TwB0AGgAZQByAA==" ), otherTimeText, otherFpsText, new ColorValue( 1, 0, 0 ), false );

			//show info panel
			List<string> infoPanel = new List<string>();

			// Triangle, batch, light and GUI renderer figures all come from this one snapshot.
			RendererWorld.Statistics stat = RendererWorld.Instance.GetStatistics();
			infoPanel.Add( StringTransforms.DecodeBase64Unicode( "VAByAGkAYQBuAGcAbABlAHMAOgAgAA==" ) + stat.TriangleCount.ToString() );
			infoPanel.Add( StringTransforms.DecodeBase64Unicode( "QgBhAHQAYwBoAGUAcwA6ACAA" ) + stat.BatchCount.ToString() );
			infoPanel.Add( StringTransforms.DecodeBase64Unicode( "TABpAGcAaAB0AHMAOgAgAA==" ) + stat.LightCount.ToString() );

			AdditionText?.Invoke( infoPanel );

			infoPanel.Add( "" );
			infoPanel.Add( StringTransforms.DecodeBase64Unicode( "RwB1AGkAIAByAGUAbgBkAGUAcgBlAHIAcwA6AA==" ) );
			infoPanel.Add( StringTransforms.DecodeBase64Unicode( "IAAgAFIAZQBuAGQAZQByAGUAZAA6ACAA" ) + stat.GuiRenderersRendered.ToString() );
			infoPanel.Add( StringTransforms.DecodeBase64Unicode( "IAAgAEIAdQBmAGYAZQByACAAZAByAGEAdwBzADoAIAA=" ) + stat.GuiRenderersBufferDraws.ToString() );

			string[] infoPanelArray = infoPanel.ToArray();

			// Drawn twice, a black shadow copy first and then green on top, one default font
			// height per line.
			renderer.AddTextLines( infoPanelArray, new Vec2( 0.01f, 0.1f ) + shadowOffset, new Vec2( 0, renderer.DefaultFont.Height ),
				HorizontalAlign.Left, VerticalAlign.Top, new ColorValue( 0.0f, 0.0f, 0.0f ) );

			renderer.AddTextLines( infoPanelArray, new Vec2( 0.01f, 0.1f ), new Vec2( 0, renderer.DefaultFont.Height ),
				HorizontalAlign.Left, VerticalAlign.Top, new ColorValue( 0, 1, 0 ) );
		}

		public static TimeCounter TotalTimeCounter
		{
			get
			{
				// Casts list entry 0 without a check, so this reads whatever counter the sort left
				// first.
				return (TimeCounter)list[ 0 ];
			}
		}
	}
}
