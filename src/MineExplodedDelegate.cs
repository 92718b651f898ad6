public delegate void MineExplodedDelegate(Mine mine, Car car);
