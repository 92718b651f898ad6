/// <summary>
/// Callback signature giving the exploding Mine and the Car it involves.
/// </summary>
public delegate void MineExplodedDelegate(Mine mine, Car car);
