/*
 * Defines an attribute whose constructor takes a type and keeps nothing, along with empty classes.
 * The DTO files in this document use those classes only as its typeof argument. So the attribute
 * records, in source only, which class each DTO corresponds to, and holds no data or behaviour
 * itself.
 */
using System;

namespace Abp.AutoMapper
{
    public class AutoMap : Attribute
    {
        public AutoMap(Type type)
        {
        }
    }

    public class AutomaticInvestigationClue
    {
    }

    public class BodyPartAnalyzableClue
    {
    }

    public class BodyPartAspect
    {
    }

    public class BodyPart
    {
    }

    public class GeolocalizedInvestigationClue
    {
    }

    public class InvestigationChapter
    {
    }

    public class InvestigationClue
    {
    }

    public class InvestigationClueChoice
    {
    }

    public class Investigation
    {
    }

    public class InvestigationLogEntry
    {
    }

    public class InvestigationObject
    {
    }

    public class InvestigationPerson
    {
    }

    public class InvestigationScene
    {
    }

    public class InvestigationSceneQuestionAnswer
    {
    }

    public class InvestigationSceneQuestion
    {
    }

    public class ScannableCodeInvestigationClue
    {
    }

    public class UnlockableInvestigationObject
    {
    }
}
