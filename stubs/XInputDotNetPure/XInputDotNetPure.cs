// Stands in for XInputDotNetPure (the XInput gamepad wrapper): no pad is connected, every input reads zero or Released.
namespace XInputDotNetPure
{
	public enum PlayerIndex { One, Two, Three, Four }

	public enum ButtonState { Pressed, Released }

	public struct GamePadButtons
	{
		internal GamePadButtons(ButtonState state)
		{
			A = B = X = Y = Start = Back = state;
		}

		public readonly ButtonState A, B, X, Y, Start, Back;
	}

	public struct GamePadThumbSticks
	{
		public struct StickValue
		{
			public float X, Y;
		}

		public StickValue Left, Right;
	}

	public struct GamePadTriggers
	{
		public float Left, Right;
	}

	public struct GamePadState
	{
		public bool IsConnected;
		public GamePadButtons Buttons;
		public GamePadThumbSticks ThumbSticks;
		public GamePadTriggers Triggers;
	}

	public static class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			GamePadState state = new GamePadState();
			state.Buttons = new GamePadButtons(ButtonState.Released);
			return state;
		}

		/// <summary>
		/// Ignores its arguments, while the real wrapper sets the pad's motor speeds.
		/// </summary>
		public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) { }
	}
}
