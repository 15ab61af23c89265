/*
 * Maps message identifiers to fixed English UI texts. A name string is parsed into MessageType,
 * that value is switched to one of the static strings, and anything unmatched yields an empty
 * string. A separate method picks a random victory phrase. All members are static, and the only
 * state is the readonly texts.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class MessageManager
{
    /// <summary>
    /// Needs the exact enum member name, because Enum.Parse is case-sensitive here. "MSG_WELCOME"
    /// returns the welcome text, while "msg_welcome" or "Welcome" becomes MSG_NONE and returns an
    /// empty string.
    /// </summary>
    public static string GetMessage(string messageName)
    {
        MessageType type = MessageType.MSG_NONE;

        try
        {
            // A null name throws ArgumentNullException, which derives from ArgumentException and
            // so is caught below too. A numeric string such as "3" parses to that underlying value
            // even if no member has it.
            type = (MessageType)Enum.Parse(typeof(MessageType), messageName);
        }
        catch (ArgumentException)
        {
            // Falling back to MSG_NONE makes an unknown name produce no text instead of passing
            // the exception to the caller.
            type = MessageType.MSG_NONE;
        }

        return GetMessage(type);
    }

    /// <summary>
    /// Each listed member returns its own string. MSG_NONE and any other value, including numbers
    /// cast into the enum, fall through to the default.
    /// </summary>
    public static string GetMessage(MessageType type)
    {
        // The cases map one to one onto the fields below. A new message therefore needs both a
        // MessageType member and a case here; without the case it comes back empty.
        switch(type)
        {
            case MessageType.MSG_WELCOME:
                return sWelcome;

            case MessageType.MSG_UNLOCKING_LEVELS:
                return sUnlockingLevels;

            case MessageType.MSG_NEW_FEATURES:
                return sNewFeatures;

            case MessageType.MSG_SLOW_ENEMY_TUTORIAL:
                return sSlowEnemyTut;

            case MessageType.MSG_TRAP_TUTORIAL:
                return sTrapTut;

            case MessageType.MSG_BUTTON_TUTORIAL:
                return sButtonTut;

            case MessageType.MSG_SWITCH_TUTORIAL:
                return sSwitchTut;

            case MessageType.MSG_FAST_ENEMY_TUTORIAL:
                return sFastEnemyTut;

            case MessageType.MSG_TELEPORT_TUTORIAL:
                return sTeleportTut;

            case MessageType.MSG_PATROL_TUTORIAL:
                return sPatrolTut;

            case MessageType.MSG_ACTIVABLE_TELEPORT_TUTORIAL:
                return sActivableTeleportTut;

            case MessageType.MSG_SINGLE_BOOSTER_TUTORIAL:
                return sSingleBoosterTut;

            case MessageType.MSG_BRIDGE_TUTORIAL:
                return sBridgeTut;

            case MessageType.MSG_MULTI_BOOSTER_TUTORIAL:
                return sMultiBoosterTut;

            case MessageType.MSG_ENEMY_BRIDGE_TUTORIAL:
                return sEnemyBridgeTut;

            case MessageType.MSG_DISPLACER_TUTORIAL:
                return sDisplacerTut;

            case MessageType.MSG_REWINDER_TUTORIAL:
                return sRewinderTut;

            case MessageType.MSG_SWITCHER_MULTI_TUTORIAL:
                return sSwitcherMultiTut;

            case MessageType.MSG_SWITCHER_SINGLE_TUTORIAL:
                return sSwitcherSingleTut;

            case MessageType.MSG_FAST_PATROL_TUTORIAL:
                return sFastPatrolTut;

            case MessageType.MSG_SINGLE_UPGRADER_TUTORIAL:
                return sSingleUpgraderTut;

            case MessageType.MSG_GHOST_ENEMY_TUTORIAL:
                return sGhostEnemyTut;

            case MessageType.MSG_UPGRADER_TUTORIAL:
                return sUpgraderTut;

            case MessageType.MSG_MIRROR_ENEMY_TUTORIAL:
                return sMirrorEnemyTut;

            case MessageType.MSG_FALLING_GROUND_TUTORIAL:
                return sFallingGroundTut;

            case MessageType.MSG_ACTIVABLE_EXIT_TUTORIAL:
                return sActivableExitTut;

            case MessageType.MSG_PRESSURE_BUTTON_TUTORIAL:
                return sPressureButtonTut;

            // The move-instruction texts hold \n line breaks: the general one shows on three lines
            // and each direction-specific one on two.
            case MessageType.MSG_MOVE_INSTRUCTIONS:
                return sMoveInstructions;

            case MessageType.MSG_MOVE_INSTRUCTIONS_UP:
                return sMoveInstructionsUp;

            case MessageType.MSG_MOVE_INSTRUCTIONS_DOWN:
                return sMoveInstructionsDown;

            case MessageType.MSG_MOVE_INSTRUCTIONS_RIGHT:
                return sMoveInstructionsRight;

            case MessageType.MSG_MOVE_INSTRUCTIONS_LEFT:
                return sMoveInstructionsLeft;

            case MessageType.MSG_LAST_FREE_LEVEL:
                return sLastFreeLevel;

            case MessageType.MSG_LAST_GAME_LEVEL:
                return sLastGameLevel;

            case MessageType.MSG_VERY_HARD_LEVEL:
                return sVeryHardLevel;

            // Returning String.Empty rather than null lets the result be assigned to a text field
            // or checked for length without a null test.
            default:
                return String.Empty;
        }
    }

    public static string GetVictoryMessage()
    {
        // Random.Range with integer bounds excludes the upper bound, so msg is 0 to 9 and every
        // case can be reached. The default branch only shares the text of case 9.
        int msg = UnityEngine.Random.Range(0, 10);
        switch(msg)
        {
            case 0:     return "Brilliant!";
            case 1:     return "You won!";
            case 2:     return "Nice!";
            // "Great!" also appears for 3, so it comes up 2 times in 10, while every other phrase
            // comes up 1 time in 10.
            case 3:     return "Great!";
            case 4:     return "Flawless!";
            case 5:     return "Great!";
            case 6:     return "Superb!";
            case 7:     return "Perfect!";
            case 8:     return "Amazing!";
            case 9:
            default:    return "Victory!";
        }
    }

    /// <summary>
    /// These static readonly fields are initialized before any method reads them, so declaring them
    /// after the methods does not matter.
    /// </summary>
    static readonly string sWelcome = "Welcome to Cubiscape! To move tap the corners of your screen. Reach the green tile to win!";
    static readonly string sUnlockingLevels = "When you complete a level two more are unlocked. Skip a difficult level if you get stuck!";
    static readonly string sNewFeatures = "Every ten levels something new is added - teleports, buttons, faster enemies...";
    static readonly string sSlowEnemyTut = "The red cube is your enemy. Avoid it!";
    static readonly string sTrapTut = "Whoever steps into the trap will have to skip two turns!";
    static readonly string sButtonTut = "Lets see what happens if you step on that blue button...";
    static readonly string sSwitchTut = "Unlike round buttons, the square ones can be pressed multiple times.";
    static readonly string sFastEnemyTut = "Elite enemies move faster than others, be careful!";
    static readonly string sTeleportTut = "Teleports can get you almost anywhere, but they will teleport enemies too!";
    static readonly string sPatrolTut = "Violet enemies are guards, they follow fixed paths!";
    static readonly string sActivableTeleportTut = "Teleports can be turned off. Try pressing that button to get it back online.";
    static readonly string sSingleBoosterTut = "Pick up those green arrows to gain two extra turns. Be careful, enemies can use them too!";
    static readonly string sBridgeTut = "The single rail can be used by you but not by your enemies.";
    static readonly string sMultiBoosterTut = "The big green arrows grant two extra turns to anyone who steps on them. They can be used repeatedly.";
    static readonly string sEnemyBridgeTut = "The double rail can be used by your enemies but not by you.";
    static readonly string sDisplacerTut = "The displacer will move anyone to the tile it points to. It rotates clockwise every time it is used.";
    static readonly string sRewinderTut = "Pick up those blue arrows to send your enemies back where they started! If they pick them up first nothing happens.";
    static readonly string sSwitcherMultiTut = "There is a timed switch in this level! When the number gets to zero all orange tiles change. Then it resets and goes again!";
    static readonly string sSwitcherSingleTut = "There is a countdown switch in this level! When the number gets to zero all orange tiles change. It never resets!";
    static readonly string sFastPatrolTut = "Elite guards move faster than their regular counterparts.";
    static readonly string sSingleUpgraderTut = "The red arrows will make your enemies stronger! If you pick them up first they will be destroyed.";
    static readonly string sGhostEnemyTut = "These ghostly enemies float above ground! They can follow you over gaps but don't activate buttons, teleports or pick up boosts.";
    static readonly string sUpgraderTut = "The big red arrows can strenghten your enemies multiple times and cannot be destroyed!";
    static readonly string sPressureButtonTut = "The violet pressure plate activates it's target only when someone stands on it.";
    static readonly string sMirrorEnemyTut = "Blue cubes will mirror your last move if they can.";
    static readonly string sFallingGroundTut = "Round tiles will disappear 3 turns after someone steps on them. They stay if someone stands on them at that time though!";
    static readonly string sActivableExitTut = "The exit is locked here! Lure your enemies to it so they will unlock it - then you can escape!";

    /// <summary>
    /// Each \n forces a line break wherever these texts are displayed.
    /// </summary>
    static readonly string sMoveInstructions = "Tap here to\nmove in this\ndirection";
    static readonly string sMoveInstructionsUp = "Tap here to\nmove up";
    static readonly string sMoveInstructionsDown = "Tap here to\nmove down";
    static readonly string sMoveInstructionsRight = "Tap here to\nmove right";
    static readonly string sMoveInstructionsLeft = "Tap here to\nmove left";

    /// <summary>
    /// The two closing texts also split their two sentences with \n, while sVeryHardLevel stays on
    /// a single line.
    /// </summary>
    static readonly string sLastFreeLevel = "You can get more levels in the shop.\nAlso try free random levels!";
    static readonly string sLastGameLevel = "Awesome, you made it to the last level!\nDon't forget to check out random levels!";
    static readonly string sVeryHardLevel = "This level is very hard. If you have trouble finishing it, try another one!";

}
