/// <summary>
/// Callback signature that passes the Car involved in a boost.
/// </summary>
public delegate void BoostCarDelegate( Car car );
