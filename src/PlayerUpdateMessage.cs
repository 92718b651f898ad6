/*
 * Compact network state for one car. Position is stored in fixed point; Euler angles, linear
 * velocity and angular velocity are quantized to shorts within fixed bounds; AI data and driver
 * inputs are stored in bytes. The LogicPlayer constructor fills the message from the live car.
 * PackMessage writes the fields into a byte buffer in a fixed order, and UnpackMessage reads them
 * back in that same order. The Position, EulerAngles, Velocity, AngularVelocity and UpdateInputs
 * accessors then turn the stored values back into floats. The generic Serialize and Deserialize
 * entry points only assert.
 */
using UnityEngine;

//=====================================================
// Deprecated. Use PlayerRunMessage instead
//=====================================================
public class PlayerUpdateMessage : ISerializable
{
    // We need a good bit of precision, thus we use 2 bytes per component
    public const int PositionInvMaxPrecision = 32767;
    /// <summary>
    /// The short encodings cover velocity from -300 to 300 and angular velocity from -100 to 100.
    /// How values beyond these bounds come out depends on Utils.ConvertNormalizedFloatToShort.
    /// </summary>
    public const float VelocityNormalizedBounds = 300.0f;
    public const float AngularVelocityNormalizedBounds = 100.0f;
    /// <summary>
    /// This must match what PackMessage writes. With 1-byte bytes, 2-byte shorts and 4-byte ints,
    /// the total is 1 index + 12 position + 6 orientation + 6 velocity + 6 angular velocity + 2 AI
    /// + 1 throttle + 1 brake + 2 steering + 1 handbrake = 38.
    /// </summary>
    public const int PackedMessageSize = 38;

    // Public
    public byte aiCharacterType;
    public byte aiUDistToRacingLine;
    public byte throttle;
    public byte brake;
    public short steering;
    public byte handBrake;
    public byte playerIndex;
    /// <summary>
    /// Position keeps 4-byte ints, while the other vectors use 2-byte shorts.
    /// </summary>
    public int[] pos = new int[3];
    public short[] orientation = new short[3];
    public short[] velocity = new short[3];
    public short[] angularVel = new short[3];

    public PlayerUpdateMessage()
    {
    }

    /// <summary>
    /// The player needs an AIPlayer component, because its fields are read below without a check.
    /// </summary>
    public PlayerUpdateMessage(LogicPlayer player)
    {
        Car car = player.CarComponent;
        AIPlayer aiPlayer = player.GetComponent<AIPlayer>();
        Transform transf = player.transform;
        Rigidbody body = player.rigidbody;

        // Only the low 8 bits of the index are kept.
        playerIndex = (byte)player.playerIndex;

        // Position
        pos[0] = Utils.ConvertToFixedPoint(transf.position.x, PositionInvMaxPrecision);
        pos[1] = Utils.ConvertToFixedPoint(transf.position.y, PositionInvMaxPrecision);
        pos[2] = Utils.ConvertToFixedPoint(transf.position.z, PositionInvMaxPrecision);

        // Orientation
        Vector3 euler = transf.eulerAngles;
        // Unity reports eulerAngles in 0..360, while the short encoding below spans -180..180, so
        // each angle is normalized first.
        euler.x = MathUtils.NormalizeAngleDegs(euler.x);
        euler.y = MathUtils.NormalizeAngleDegs(euler.y);
        euler.z = MathUtils.NormalizeAngleDegs(euler.z);
        orientation[0] = Utils.ConvertNormalizedFloatToShort(euler.x, -180.0f, 180.0f);
        orientation[1] = Utils.ConvertNormalizedFloatToShort(euler.y, -180.0f, 180.0f);
        orientation[2] = Utils.ConvertNormalizedFloatToShort(euler.z, -180.0f, 180.0f);

        // Velocity
        velocity[0] = Utils.ConvertNormalizedFloatToShort(body.velocity.x, -VelocityNormalizedBounds, VelocityNormalizedBounds);
        velocity[1] = Utils.ConvertNormalizedFloatToShort(body.velocity.y, -VelocityNormalizedBounds, VelocityNormalizedBounds);
        velocity[2] = Utils.ConvertNormalizedFloatToShort(body.velocity.z, -VelocityNormalizedBounds, VelocityNormalizedBounds);

        // Angular Velocity
        angularVel[0] = Utils.ConvertNormalizedFloatToShort(body.angularVelocity.x, -AngularVelocityNormalizedBounds, AngularVelocityNormalizedBounds);
        angularVel[1] = Utils.ConvertNormalizedFloatToShort(body.angularVelocity.y, -AngularVelocityNormalizedBounds, AngularVelocityNormalizedBounds);
        angularVel[2] = Utils.ConvertNormalizedFloatToShort(body.angularVelocity.z, -AngularVelocityNormalizedBounds, AngularVelocityNormalizedBounds);

        // AI player info
        aiCharacterType = (byte)aiPlayer.CharacterType;
        // The racing-line offset is quantized to a byte over -1..1.
        aiUDistToRacingLine = Utils.ConvertNormalizedFloatToByte(aiPlayer.UDistToRacingLine, -1.0f, 1.0f);

        // Inputs
        throttle = Utils.Convert01FloatToByte(car.inputController.Throttle);
        brake = Utils.Convert01FloatToByte(car.inputController.Brake);
        handBrake = (byte)(car.inputController.HandBrake ? 1 : 0);
        steering = Utils.ConvertNormalizedFloatToShort(car.inputController.Steering, -1.0f, 1.0f);
    }
    /// <summary>
    /// Decodes with the same precision constant used when encoding, so the round trip loses
    /// anything finer than one fixed-point step.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            float posX, posY, posZ;
            posX = Utils.ConvertFromFixedPoint(pos[0], PositionInvMaxPrecision);
            posY = Utils.ConvertFromFixedPoint(pos[1], PositionInvMaxPrecision);
            posZ = Utils.ConvertFromFixedPoint(pos[2], PositionInvMaxPrecision);

            return new Vector3(posX, posY, posZ);
        }
    }

    /// <summary>
    /// The angles come back in -180..180 rather than Unity's 0..360 form; assigning them as Euler
    /// angles gives the same rotation.
    /// </summary>
    public Vector3 EulerAngles
    {
        get
        {
            float x, y, z;
            x = Utils.ConvertShortToNormalizedFloat(orientation[0], -180.0f, 180.0f);
            y = Utils.ConvertShortToNormalizedFloat(orientation[1], -180.0f, 180.0f);
            z = Utils.ConvertShortToNormalizedFloat(orientation[2], -180.0f, 180.0f);

            return new Vector3(x, y, z);
        }
    }

    public Vector3 Velocity
    {
        get
        {
            float x, y, z;
            x = Utils.ConvertShortToNormalizedFloat(velocity[0], -VelocityNormalizedBounds, VelocityNormalizedBounds);
            y = Utils.ConvertShortToNormalizedFloat(velocity[1], -VelocityNormalizedBounds, VelocityNormalizedBounds);
            z = Utils.ConvertShortToNormalizedFloat(velocity[2], -VelocityNormalizedBounds, VelocityNormalizedBounds);

            return new Vector3(x, y, z);
        }
    }

    public Vector3 AngularVelocity
    {
        get
        {
            float x, y, z;
            x = Utils.ConvertShortToNormalizedFloat(angularVel[0], -AngularVelocityNormalizedBounds, AngularVelocityNormalizedBounds);
            y = Utils.ConvertShortToNormalizedFloat(angularVel[1], -AngularVelocityNormalizedBounds, AngularVelocityNormalizedBounds);
            z = Utils.ConvertShortToNormalizedFloat(angularVel[2], -AngularVelocityNormalizedBounds, AngularVelocityNormalizedBounds);

            return new Vector3(x, y, z);
        }
    }

    //======================================================
    // ISerializable stuff ( this is not the way we are
    // going to send these messages, it is just used for
    // debugging
    //======================================================
    public void Serialize(IBasicSerializer serializer, string attribName)
    {
        // The binary form is only produced through PackMessage and UnpackMessage.
        DebugUtils.Assert(false, "This message is not prepared to be serialized. Instead use the PackMessage function");        
    }

    public bool Deserialize(IBasicDeserializer deserializer)
    {
        DebugUtils.Assert(false, "This message is not prepared to be deserialized. Instead use the UnpackMessage function");
        return false;
    }

    //=============================
    // Methods
    //=============================
    public byte[] PackMessage()
    {
        // A fresh buffer of exactly PackedMessageSize bytes. The write order here must stay
        // identical to the other PackMessage overload and to UnpackMessage.
        byte[] msg = new byte[PackedMessageSize];
        int offset = 0;

        Utils.PackToByteArray(msg, playerIndex, ref offset);

        Utils.PackToByteArray(msg, pos[0], ref offset);
        Utils.PackToByteArray(msg, pos[1], ref offset);
        Utils.PackToByteArray(msg, pos[2], ref offset);

        Utils.PackToByteArray(msg, orientation[0], ref offset);
        Utils.PackToByteArray(msg, orientation[1], ref offset);
        Utils.PackToByteArray(msg, orientation[2], ref offset);

        Utils.PackToByteArray(msg, velocity[0], ref offset);
        Utils.PackToByteArray(msg, velocity[1], ref offset);
        Utils.PackToByteArray(msg, velocity[2], ref offset);

        Utils.PackToByteArray(msg, angularVel[0], ref offset);
        Utils.PackToByteArray(msg, angularVel[1], ref offset);
        Utils.PackToByteArray(msg, angularVel[2], ref offset);

        Utils.PackToByteArray(msg, aiCharacterType, ref offset);
        Utils.PackToByteArray(msg, aiUDistToRacingLine, ref offset);

        Utils.PackToByteArray(msg, throttle, ref offset);
        Utils.PackToByteArray(msg, brake, ref offset);
        Utils.PackToByteArray(msg, steering, ref offset);
        Utils.PackToByteArray(msg, handBrake, ref offset);

        return msg;
    }

    /// <summary>
    /// Writes into the caller's buffer and advances offset by 38, so several messages can be packed
    /// back to back, as RaceUpdateMessage does. The assert is the only length check.
    /// </summary>
    public void PackMessage(byte[] msg, ref int offset)
    {
        DebugUtils.Assert(msg.Length >= offset + PackedMessageSize, "The array is not long enough!");

        Utils.PackToByteArray(msg, playerIndex, ref offset);

        Utils.PackToByteArray(msg, pos[0], ref offset);
        Utils.PackToByteArray(msg, pos[1], ref offset);
        Utils.PackToByteArray(msg, pos[2], ref offset);

        Utils.PackToByteArray(msg, orientation[0], ref offset);
        Utils.PackToByteArray(msg, orientation[1], ref offset);
        Utils.PackToByteArray(msg, orientation[2], ref offset);

        Utils.PackToByteArray(msg, velocity[0], ref offset);
        Utils.PackToByteArray(msg, velocity[1], ref offset);
        Utils.PackToByteArray(msg, velocity[2], ref offset);

        Utils.PackToByteArray(msg, angularVel[0], ref offset);
        Utils.PackToByteArray(msg, angularVel[1], ref offset);
        Utils.PackToByteArray(msg, angularVel[2], ref offset);

        Utils.PackToByteArray(msg, aiCharacterType, ref offset);
        Utils.PackToByteArray(msg, aiUDistToRacingLine, ref offset);

        Utils.PackToByteArray(msg, throttle, ref offset);
        Utils.PackToByteArray(msg, brake, ref offset);
        Utils.PackToByteArray(msg, steering, ref offset);
        Utils.PackToByteArray(msg, handBrake, ref offset);
    }

    public bool UnpackMessage(byte[] msg, ref int offset)
    {
        // The full 38 bytes are checked up front, so the reads below need no checks of their own.
        // On a short buffer, the method returns false and leaves offset and the fields untouched.
        bool ret = msg.Length >= offset + PackedMessageSize;
        if (!ret)
        {
            return false;
        }

        Utils.UnpackFromArray(msg, out playerIndex, ref offset);

        Utils.UnpackFromArray(msg, out pos[0], ref offset);
        Utils.UnpackFromArray(msg, out pos[1], ref offset);
        Utils.UnpackFromArray(msg, out pos[2], ref offset);

        Utils.UnpackFromArray(msg, out orientation[0], ref offset);
        Utils.UnpackFromArray(msg, out orientation[1], ref offset);
        Utils.UnpackFromArray(msg, out orientation[2], ref offset);

        Utils.UnpackFromArray(msg, out velocity[0], ref offset);
        Utils.UnpackFromArray(msg, out velocity[1], ref offset);
        Utils.UnpackFromArray(msg, out velocity[2], ref offset);

        Utils.UnpackFromArray(msg, out angularVel[0], ref offset);
        Utils.UnpackFromArray(msg, out angularVel[1], ref offset);
        Utils.UnpackFromArray(msg, out angularVel[2], ref offset);

        Utils.UnpackFromArray(msg, out aiCharacterType, ref offset);
        Utils.UnpackFromArray(msg, out aiUDistToRacingLine, ref offset);

        Utils.UnpackFromArray(msg, out throttle, ref offset);
        Utils.UnpackFromArray(msg, out brake, ref offset);
        Utils.UnpackFromArray(msg, out steering, ref offset);
        Utils.UnpackFromArray(msg, out handBrake, ref offset);

        return ret;
    }

    /// <summary>
    /// The out parameters share the fields' names, hence the "this." prefixes. Throttle and brake
    /// come back in 0..1 and steering in -1..1, and any nonzero handbrake byte counts as pulled.
    /// </summary>
    public void UpdateInputs(out float throttle, out float brake, out float steering, out bool handbrake)
    {
        throttle = Utils.ConvertByteTo01Float(this.throttle);
        brake = Utils.ConvertByteTo01Float(this.brake);
        steering = Utils.ConvertShortToNormalizedFloat(this.steering, -1.0f, 1.0f);
        handbrake = handBrake != 0;
    }
}
