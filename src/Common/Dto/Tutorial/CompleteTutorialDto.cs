/*
 * Request listing the ids of tutorials to mark as complete.
 */
using System.Collections.Generic;

namespace Common.Dto.Tutorial {
    public class CompleteTutorialDto {
        public List<ulong> TutorialIds { get; set; }
    }
}
