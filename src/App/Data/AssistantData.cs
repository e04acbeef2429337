/*
 * Enums for assistant triggers, the conditions under which an assistant entry runs, and the kinds
 * of carousel shown. None is the first member of each enum, so it is the default value of any
 * field of these types. Members are numbered implicitly from 0, so inserting one shifts the values
 * of every member after it.
 */
using App.Models;
using UnityEngine;

namespace App.Data
{
    public enum AssistantEvent
    {
        None,
        Custom,
        Enter,
        Emotions,
        Theory,
        Serotonin,
        Dopamine,
        Noradrenaline,
        DropperTutorial,
        EnterBrain,
        DropperCollectedTutorial,
        EasyCollected,
        CriticalPoint,
        HardCollected,
        TutorialEnd,
        TutorialVacant,
        MediatorsToEmotions,
        DropperCollected,
        EmotionCollected,
        FinalVacant,
        FinalBad,
        FinalGood,
        DestinyLost,
        DestinyChanged,
        DestinyObtained,
        PCortex,
        DestiniesUnlocked
    }
    
    public enum AssistantExecutionType
    {
        None,
        Always,
        Tutorial,
        NotTutorial,
        AlwaysMediumOncePerUserOther
    }

    public enum CarouselType
    {
        None,
        Intro,
        OutroNormal,
        OutroGood,
        MetaGameHowTo,
        RacingControlHowTo,
        RacingHowTo,
        ShootingHowTo,
        Start
    }
}
