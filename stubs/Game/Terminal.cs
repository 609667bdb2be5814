// Stand-in for the game (the ship's terminal: Terminal, its keywords and nodes), not the real
// game: data holders, and the host's act for a node that reroutes the ship.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The ship's terminal. Loading a reroute node pays for it and changes the level.</summary>
public class Terminal : MonoBehaviour
{
    public TerminalNodesList terminalNodes;
    public SelectableLevel[] moonsCatalogueList = new SelectableLevel[0];
    public int groupCredits;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    public void LoadNewNode(TerminalNode node)
    {
        if (node.buyRerouteToMoon >= 0 && groupCredits >= node.itemCost)
        {
            groupCredits -= node.itemCost;
            StartOfRound.Instance.ChangeLevel(node.buyRerouteToMoon);
        }
    }
}

public class TerminalNodesList : ScriptableObject
{
    public TerminalKeyword[] allKeywords = new TerminalKeyword[0];
}

/// <summary>A word the terminal knows: a verb with its nouns, or a word with its own result.</summary>
public class TerminalKeyword : ScriptableObject
{
    public string word;
    public bool isVerb;
    public TerminalKeyword defaultVerb;
    public CompatibleNoun[] compatibleNouns = new CompatibleNoun[0];
    public TerminalNode specialKeywordResult;
}

[Serializable]
public class CompatibleNoun
{
    public TerminalKeyword noun;
    public TerminalNode result;

    public CompatibleNoun(TerminalKeyword noun, TerminalNode result)
    {
        this.noun = noun;
        this.result = result;
    }
}

/// <summary>A screen of the terminal. buyRerouteToMoon: -1 none, -2 the route prompt, else the level to go to.</summary>
public class TerminalNode : ScriptableObject
{
    public string displayText;
    public int buyRerouteToMoon = -1;
    public int itemCost;
    public int displayPlanetInfo = -1;
    public CompatibleNoun[] terminalOptions = new CompatibleNoun[0];
    public string creatureName;
    public bool clearPreviousText;
    public int maxCharactersToType;
}
