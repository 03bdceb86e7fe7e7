/*
 * AutoMapper profile that maps GameAssets to GameAssetsDto and back through ReverseMap.
 */
using AutoMapper;
using WelsaLor.Data.Entities;
using WelsaLor.Model.Dto.SessionInfo;

namespace WelsaLor.Data
{
    public class SessionAutoMapper : Profile
    {
        public SessionAutoMapper()
        {
            CreateMap<GameAssets, GameAssetsDto>().ReverseMap();
        }
    }
}
