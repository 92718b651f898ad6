/*
 * Holds the static resource-path tables that EditorObjectsDataBase reads once to build its
 * catalog. Object entries have the form "Ambient/TypeFolder/Name" and background entries the form
 * "Ambient/Background/Name". Both are loaded relative to TrackEditor/ in a Resources folder.
 */
using UnityEngine;

public static class EditorObjectsList 
{
        /// <summary>
        /// Each entry must split on '/' into exactly three parts, or the database skips it with a
        /// warning. The middle part should name an ObjectType, ignoring case; anything else is
        /// filed under Large. Ambients are created in the order they first appear here: KidsRoom,
        /// Street, Kitchen, then Garage, which fixes their indices 0 to 3. Entries also keep this
        /// order within each per-type list. Names repeated in two ambients, such as Nut and Screw,
        /// stay separate entries because lookups go through the ambient first. No entry uses
        /// GameSpecific, so those per-type lists stay empty. Adding an object takes a prefab at the
        /// matching Resources path plus a line here. That prefab should carry an EditorObject
        /// component, or LoadEditorObject logs a warning.
        /// </summary>
        public static string[] objects =
        {
            //===============================================
            //Ambiente: KidsRoom
            //===============================================
            //Large
            "KidsRoom/Large/Alien",
            "KidsRoom/Large/Duck",
            "KidsRoom/Large/DuckBath",
            "KidsRoom/Large/Plane",
            "KidsRoom/Large/Robot",
            "KidsRoom/Large/TrainHead",
            "KidsRoom/Large/TrainWagon1",
            "KidsRoom/Large/TrainWagon2",
            "KidsRoom/Large/TrainWagon3",
            "KidsRoom/Large/UFO",
            "KidsRoom/Large/WormLong",
            "KidsRoom/Large/WormShort",

            //Medium
            "KidsRoom/Medium/Ball",
            "KidsRoom/Medium/ToyCube1",
            "KidsRoom/Medium/ToyCube2",
            "KidsRoom/Medium/ToyCube3",
            "KidsRoom/Medium/WoodpieceBasicRed",
            "KidsRoom/Medium/WoodpieceBasicGreen",
            "KidsRoom/Medium/WoodpieceBasicBlue",
            "KidsRoom/Medium/WoodpieceBasicYellow",
            "KidsRoom/Medium/WoodpieceBridgeRed",
            "KidsRoom/Medium/WoodpieceBridgeGreen",
            "KidsRoom/Medium/WoodpieceBridgeBlue",
            "KidsRoom/Medium/WoodpieceBridgeYellow",
            "KidsRoom/Medium/WoodpieceCubeRed",
            "KidsRoom/Medium/WoodpieceCubeGreen",
            "KidsRoom/Medium/WoodpieceCubeBlue",
            "KidsRoom/Medium/WoodpieceCubeYellow",
            "KidsRoom/Medium/WoodpiecePiramidRed",
            "KidsRoom/Medium/WoodpiecePiramidGreen",
            "KidsRoom/Medium/WoodpiecePiramidYellow",
            "KidsRoom/Medium/WoodpiecePiramidBlue",
            "KidsRoom/Medium/WoodpieceRampRed",
            "KidsRoom/Medium/WoodpieceRampGreen",
            "KidsRoom/Medium/WoodpieceRampYellow",
            "KidsRoom/Medium/WoodpieceRampBlue",

            //Movable
            "KidsRoom/Movable/ConstructionPieceBlue",
            "KidsRoom/Movable/ConstructionPieceGreen",
            "KidsRoom/Movable/ConstructionPieceRed",
            "KidsRoom/Movable/ConstructionPieceYellow",
            "KidsRoom/Movable/Piece_L",
            "KidsRoom/Movable/Piece_Long",
            "KidsRoom/Movable/Piece_Short",
            "KidsRoom/Movable/Piece_Square",

            //===============================================
            //Ambiente: Street
            //===============================================
            //Large
            "Street/Large/BarrierRed",
            "Street/Large/BarrierWhite",
            "Street/Large/BoxNoArrows",
            "Street/Large/BoxWithArrows",
            "Street/Large/CardboardRamp",
            "Street/Large/GoThroughBox",
            "Street/Large/OilBarrel",
            "Street/Large/Ramp",
            "Street/Large/StreetBin",

            //Medium
            "Street/Medium/Can",
            "Street/Medium/Cone",
            "Street/Medium/ConstructionSignal",
            "Street/Medium/FallenCone",
            "Street/Medium/GarbageBag",
            "Street/Medium/Hydrant",
            "Street/Medium/StreetBall",
            "Street/Medium/Wheel1",
            "Street/Medium/Wheel2",

            //Movable
            "Street/Movable/Nut",
            "Street/Movable/Screw",
            
            //===============================================
            //Ambiente: Kitchen
            //===============================================
            //Large
            "Kitchen/Large/Bowl",
            "Kitchen/Large/CerealsBox",
            "Kitchen/Large/CoffeeMachine",
            "Kitchen/Large/EggsBox",
            "Kitchen/Large/FruitBowl",
            "Kitchen/Large/KitchenRamp",
            "Kitchen/Large/Plate",
            "Kitchen/Large/Pot",
            "Kitchen/Large/RollingPin",
            "Kitchen/Large/SushiPack",
            "Kitchen/Large/SushiTable",
            "Kitchen/Large/Toaster",
            "Kitchen/Large/WineBottle",
            "Kitchen/Large/WineBottleHorizontal",
            "Kitchen/Large/WineRack",
            "Kitchen/Large/WineRackEmpty",

            //Medium
            "Kitchen/Medium/Apple",
            "Kitchen/Medium/Banana",
            "Kitchen/Medium/Burger",
            "Kitchen/Medium/CheeseWedge",
            "Kitchen/Medium/Doughnut",
            "Kitchen/Medium/Egg",
            "Kitchen/Medium/Fork",
            "Kitchen/Medium/Knife",
            "Kitchen/Medium/Lemon",
            "Kitchen/Medium/Muffin",
            "Kitchen/Medium/Pear",
            "Kitchen/Medium/Sandwich",
            "Kitchen/Medium/Skimmer",
            "Kitchen/Medium/Spoon",
            "Kitchen/Medium/Toast",
            "Kitchen/Medium/Watermelon",
            "Kitchen/Medium/WoodenSpoon",

            //Movable
            "Kitchen/Movable/Sushi1",
            "Kitchen/Movable/Sushi2",
            "Kitchen/Movable/Sushi3",
            "Kitchen/Movable/Sushi4",
            "Kitchen/Movable/Sushi5",
            "Kitchen/Movable/Sushi6",
            "Kitchen/Movable/Sushi7",

            //===============================================
            //Ambiente: Garage
            //===============================================
            //Large
            "Garage/Large/GasCan",
            "Garage/Large/Lamp",
            "Garage/Large/SandBag",
            "Garage/Large/Saw",
            "Garage/Large/SmallBox",
            "Garage/Large/Toolbox",
            "Garage/Large/TubeCurve",
            "Garage/Large/TubeCurve90Degs",
            "Garage/Large/TubeRamp",
            "Garage/Large/WateringCan",
            
            //Medium
            "Garage/Medium/Bottle_Horizontal",
            "Garage/Medium/Bottle_Vertical",
            "Garage/Medium/GlueBottle",
            "Garage/Medium/Hammer",
            "Garage/Medium/OilBottle",
            "Garage/Medium/OilCan",
            "Garage/Medium/PuttyKnife",
            "Garage/Medium/Screwdriver",
            "Garage/Medium/TapeMeasureCurve",
            "Garage/Medium/TapeMeasureStraight",
            "Garage/Medium/Wrench1",
            "Garage/Medium/Wrench2",

            //Movable
            "Garage/Movable/Nut",
            "Garage/Movable/Screw",
        };

    /// <summary>
    /// The text before the first slash becomes the background's ambient, which
    /// FindAmbientBackgroundCaseInsensitive matches against. There is one background per ambient
    /// here. If two entries shared an ambient, that lookup would return the later one. Entries
    /// whose prefab fails to load are dropped from the database.
    /// </summary>
    public static string[] backgrounds =
    {
        "KidsRoom/Background/VisualBackground",
        "Street/Background/VisualBackground",
        "Kitchen/Background/VisualBackground",
        "Garage/Background/VisualBackground",
    };
}
